/*
 * Turns an input .docx into an output .docx with generated content spliced in. The package is
 * unzipped into a fresh temp folder, the needed parts are located by file name, and a chain of
 * part generators rewrites them before the folder is zipped again. Styles run first so their names
 * and definitions can feed the body generator. The body generator then yields list ids, relations
 * and content types, which the numbering, relationship and content-types generators use in that
 * order. Private path fields filled during unzipping carry state between the steps, so unzipping
 * must come before the generators are built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Quaratia.DocumentModel.SpecGen;
using Quaratia.Generators.Utils;
using Quaratia.Linq;

namespace Quaratia.Generators.FormattedDocument.Generators.DocxGenerator
{
    public class DocxGenerator
    {
        /// <summary>
        /// Placed between "rId" and the counter in every id GenerateRelId returns, e.g.
        /// rId_QUARATIA11 for the first call.
        /// </summary>
        private const string REL_LABEL = "_QUARATIA";
        /// <summary>
        /// Marker text handed to DocumentPartGenerator; the write-only InsertionId property
        /// replaces it and must be set before Generate, since the value is read when the generators
        /// are built.
        /// </summary>
        private string _InsertionId = "[[INSERT QUARATIA SPEC]]";
        /// <summary>
        /// Recreated empty by the constructor; it holds the unzipped package and is zipped back as
        /// the output, so anything left in it ends up in the .docx.
        /// </summary>
        private readonly string _TempDirectory;
        // Need to have this counter start at a high value, so that some of the values that Word has already 
        // used stay untouched.
        private static int _RelationCount = 10;
        /// <summary>
        /// Folder of document.xml inside the package, relative (e.g. "word"), recorded by PartScan
        /// and passed to the document generator as its working path.
        /// </summary>
        private string _RelationWorkingDir;

        /// <summary>
        /// Full paths of the located parts inside the temp directory, each set by PartScan from the
        /// first entry with the matching file name; they stay null for parts the package lacks.
        /// </summary>
        private string _ContentPath;
        private string _RelationPath;
        private string _DocumentPath;
        private string _NumberingPath;
        private string _StylePath;

        /// <summary>
        /// Output paths beside each part, set in CreatePartGenerators and passed as the output path
        /// of the matching part generator.
        /// </summary>
        private string _TempContentPath;
        private string _TempRelationPath;
        private string _TempDocumentPath;
        private string _TempNumberingPath;
        private string _TempStylePath;


        /// <summary>
        /// Its numbering and styles flags are set while unzipping; it is then handed to the
        /// document generator, whose ContentTypes goes on to the content-types generator.
        /// </summary>
        private readonly ContentTypes _ContentTypes = new ContentTypes();

        /// <summary>
        /// Starts empty and is replaced by the document generator's properties during Generate.
        /// </summary>
        public DocumentProperties DocProps { get; private set; }

        /// <summary>
        /// Deleting any leftover folder first gives each instance an empty temp directory; creating
        /// a second instance in the same running instance wipes the first one's files.
        /// </summary>
        public DocxGenerator()
        {
            DocProps = new DocumentProperties();
            _TempDirectory = Path.Combine(FileOperations.RunningInstanceTempPath, "docxGenTemp");
            if (Directory.Exists(_TempDirectory))
                Directory.Delete(_TempDirectory, true);
            Directory.CreateDirectory(_TempDirectory);
        }

        public string InsertionId
        {
            set { _InsertionId = value; }
        }

        public string InputDocumentPath { get; set; }
        public string OutputDocumentPath { get; set; }
        public Document Document { get; set; }
        public WordSpecOptions WordOptions { get; set; }

        /// <summary>
        /// These three are set only during Generate; MissingStyles stays null unless at least one
        /// style was missing.
        /// </summary>
        public bool StylesNotFoundInDocument { get; private set; }
        public bool InsertionIdNotFoundInDocument { get; private set; }
        public IEnumerable<string> MissingStyles { get; private set; }

        /// <summary>
        /// Order matters: unzipping fills the part paths, styles feed the body, the numbering
        /// part's first free id is read before the body creates list ids, and relations and content
        /// types are written after the body has added to them. Errors surface as exceptions; the
        /// method returns true whenever it finishes.
        /// </summary>
        public bool Generate()
        {
            UnzipDocxToTempDir(InputDocumentPath);
            DocumentPartGenerator documentGenerator;
            RelationPartGenerator relationGenerator;
            ContentTypesPartGenerator contentGenerator;
            NumberingPartGenerator numberingGenerator;
            StylesPartGenerator stylePartGenerator;
            CreatePartGenerators(out documentGenerator, out relationGenerator, out contentGenerator, out numberingGenerator, out stylePartGenerator);
            GenerateStyles(stylePartGenerator);

            documentGenerator.TempDir = _TempDirectory;
            // Reading FirstFreeListIdNum also scans an existing numbering part for its highest
            // abstract id, which the numbering generator needs later; e.g. a highest numId of 3
            // gives a start of 4.
            documentGenerator.StartingListNumber = numberingGenerator.FirstFreeListIdNum;
            documentGenerator.Document = Document;
            documentGenerator.ContentTypes = _ContentTypes;
            documentGenerator.WorkingPath = _RelationWorkingDir;
            // The body gets the style names as resolved by the styles generator, not this class's
            // WordOptions directly.
            documentGenerator.WordOptions = stylePartGenerator.StyleNames;
            documentGenerator.StyleDefintions = stylePartGenerator.StyleDefinitions;
            documentGenerator.Generate();

            // A missing marker is only reported through InsertionIdNotFoundInDocument; generation
            // and zipping still go ahead.
            if (documentGenerator.Status.Equals(DocumentPartGenerator.DocumentPartStatus.DidNotFindInsertionId))
                InsertionIdNotFoundInDocument = true;

            DocProps = documentGenerator.DocProps;

            // List ids created while writing the body become the num entries of the numbering
            // part.
            numberingGenerator.ListIDs = documentGenerator.ListIds;
            numberingGenerator.Generate();

            contentGenerator.ContentTypes = documentGenerator.ContentTypes;
            relationGenerator.Relations = documentGenerator.Relations;
            // Adds the numbering part's relation, which the numbering generator creates only when
            // it writes a fresh numbering.xml.
            relationGenerator.Add(numberingGenerator.Relation);
            relationGenerator.Generate();
            contentGenerator.Generate();

            // Call FastZip code here. Zip up the temp directory into OutputDocumentPath.
            CreateFastZip(OutputDocumentPath, _TempDirectory);

            return true;
        }

        /// <summary>
        /// The styles generator takes the requested names from WordOptions and reports which of
        /// them the document's styles part lacks.
        /// </summary>
        private void GenerateStyles(StylesPartGenerator stylePartGenerator)
        {
            stylePartGenerator.StyleNames = WordOptions;
            stylePartGenerator.Generate();

            if (Enumerable.Any(stylePartGenerator.MissingStyles))
            {
                StylesNotFoundInDocument = true;
                MissingStyles = stylePartGenerator.MissingStyles;
            }
        }

        /// <summary>
        /// Temporary outputs sit beside their inputs in the same package folder. A package without
        /// numbering.xml gets a new one next to document.xml, built by an output-only generator so
        /// no input is read.
        /// </summary>
        private void CreatePartGenerators(out DocumentPartGenerator documentGenerator, out RelationPartGenerator relationGenerator,
            out ContentTypesPartGenerator contentGenerator, out NumberingPartGenerator numberingGenerator, out StylesPartGenerator stylePartGenerator)
        {
            _TempRelationPath = Path.Combine(Path.GetDirectoryName(_RelationPath), "AXUREtempdocument.xml.rels");
            relationGenerator = new RelationPartGenerator(_RelationPath, _TempRelationPath);

            _TempDocumentPath = Path.Combine(Path.GetDirectoryName(_DocumentPath), "AXUREtempDoc.xml");
            documentGenerator = new DocumentPartGenerator(_DocumentPath, _TempDocumentPath, _InsertionId);

            _TempContentPath = Path.Combine(Path.GetDirectoryName(_ContentPath), "AXUREtempcontent.xml");
            contentGenerator = new ContentTypesPartGenerator(_ContentPath, _TempContentPath);

            _TempStylePath = Path.Combine(Path.GetDirectoryName(_StylePath), "AXUREtempstyles.xml");
            stylePartGenerator = new StylesPartGenerator(_StylePath, _TempStylePath);

            if (_ContentTypes.ContainsNumbering)
            {
                _TempNumberingPath = Path.Combine(Path.GetDirectoryName(_NumberingPath), "AXUREtempnumbering.xml");
                numberingGenerator = new NumberingPartGenerator(_NumberingPath, _TempNumberingPath);
            }
            else
            {
                _NumberingPath = Path.Combine(Path.GetDirectoryName(_DocumentPath), "numbering.xml");
                numberingGenerator = new NumberingPartGenerator(_NumberingPath);
            }
        }

        /// <summary>
        /// Copies the input under a GUID name into the temp directory, streams every entry out
        /// beside it, and deletes the copy so it is not included when the folder is zipped. Throws
        /// if no styles.xml was found.
        /// </summary>
        private void UnzipDocxToTempDir(string docxFile)
        {
            // Create a mutually exclusive name, to remove doubt that a particular file has to be unzipped to a
            // particular location.
            var guidName = System.Guid.NewGuid().ToString();
            var zippedFilePath = Path.Combine(_TempDirectory, guidName + ".docx");
            File.Copy(docxFile, zippedFilePath);

            using (var docxFileZip = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(File.OpenRead(zippedFilePath)))
            {
                ICSharpCode.SharpZipLib.Zip.ZipEntry zippedPart;
                while ((zippedPart = docxFileZip.GetNextEntry()) != null)
                {
                    // The target path is resolved and checked before anything is written, so an
                    // entry whose name climbs out of the temp directory aborts the unzip with
                    // InvalidDataException.
                    var entryPath = GetExtractionPath(zippedPart.Name);
                    var directoryName = Path.GetDirectoryName(zippedPart.Name);
                    var fileName = Path.GetFileName(zippedPart.Name);

                    // Every entry is scanned, directory entries included; PartScan reacts only to
                    // known file names.
                    PartScan(directoryName, fileName);

                    if (directoryName.Length > 0)
                        Directory.CreateDirectory(Path.Combine(_TempDirectory, directoryName));

                    // Directory entries have an empty file name and produce only the folder
                    // created above.
                    if (fileName != String.Empty)
                    {
                        // After GetNextEntry, reading from the zip stream yields just that entry's
                        // bytes.
                        using (FileStream streamWriter = File.Create(entryPath))
                            CopyStream(docxFileZip, streamWriter);
                    }
                }
            }
            
            File.Delete(zippedFilePath);

            if (!_ContentTypes.ContainsStyles)
                throw new Exception("No styles present in this document!");
        }

        /// <summary>
        /// Normalizes both paths and requires the result to start with the base plus a separator.
        /// E.g. base /t/docxGenTemp with entry word/document.xml gives
        /// /t/docxGenTemp/word/document.xml; entry ../x resolves to /t/x and is rejected; the
        /// separator also rejects a sibling such as /t/docxGenTempX.
        /// </summary>
        private string GetExtractionPath(string entryName)
        {
            var basePath = Path.GetFullPath(_TempDirectory);
            var fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
            var baseWithSeparator = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? basePath
                : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(baseWithSeparator, StringComparison.Ordinal))
                throw new InvalidDataException("Document part '" + entryName + "' lies outside the extraction directory.");
            return fullPath;
        }

        /// <summary>
        /// Copies in 2048-byte chunks until Read returns 0; an empty input writes nothing.
        /// </summary>
        private void CopyStream(Stream input, Stream output)
        {
            const int bufferSize = 2048;
            var buffer = new byte[bufferSize];
            int totalBytes = input.Read(buffer, 0, buffer.Length);

            while (totalBytes > 0)
            {
                output.Write(buffer, 0, totalBytes);
                totalBytes = input.Read(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Matches on file name alone, whatever the folder, and keeps the first hit for each name,
        /// so a later entry with the same name in another folder is ignored. Finding numbering.xml
        /// or styles.xml also sets the matching flag on _ContentTypes.
        /// </summary>
        private void PartScan(string directoryName, string fileName)
        {
            //look at directory and file names to figure out what is in the docx
            switch (fileName)
            {
                case "document.xml":
                {
                    if (String.IsNullOrEmpty(_DocumentPath))
                    {
                        // The relative folder is kept for the document generator, while the full
                        // path points into the temp copy.
                        _RelationWorkingDir = directoryName;
                        _DocumentPath = Path.Combine(Path.Combine(_TempDirectory, directoryName), fileName);
                    }
                    break;
                }
                case "document.xml.rels":
                {
                    if (String.IsNullOrEmpty(_RelationPath))
                        _RelationPath = Path.Combine(Path.Combine(_TempDirectory, directoryName), fileName);
                    break;
                }
                case "[Content_Types].xml":
                {
                    if (String.IsNullOrEmpty(_ContentPath))
                        _ContentPath = Path.Combine(Path.Combine(_TempDirectory, directoryName), fileName);
                    break;
                }
                case "numbering.xml":
                {

                    if (String.IsNullOrEmpty(_NumberingPath))
                    {
                        _ContentTypes.ContainsNumbering = true;
                        _NumberingPath = Path.Combine(Path.Combine(_TempDirectory, directoryName), fileName);
                    }
                    break;
                }
                case "styles.xml":
                {
                    if (String.IsNullOrEmpty(_StylePath))
                    {
                        _ContentTypes.ContainsStyles = true;
                        _StylePath = Path.Combine(Path.Combine(_TempDirectory, directoryName), fileName);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Recurses through sourcePath and passes the pattern as SharpZipLib's file filter; the
        /// archive is written to targetPath.
        /// </summary>
        private void CreateFastZip(string targetPath, string sourcePath)
        {    
            var fastZip = new ICSharpCode.SharpZipLib.Zip.FastZip();
            fastZip.CreateZip(targetPath, sourcePath, true, "[^a-zA-Z0-9]");
        }

        /// <summary>
        /// Pre-increments the shared static counter, so the first call returns rId_QUARATIA11 and
        /// the next rId_QUARATIA12; numbering carries on across instances and across calls to
        /// Generate.
        /// </summary>
        public static string GenerateRelId()
        {
            _RelationCount++;
            return "rId" + REL_LABEL + _RelationCount;
        }
    }
}
