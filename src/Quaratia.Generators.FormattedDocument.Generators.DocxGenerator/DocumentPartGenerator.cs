/*
 * Splices generated content into a Word document part at the node holding a marker text, then
 * rewrites the part file in place. Generate first scans the part once. That scan captures the
 * first section properties after the marker, its page size and margins, and the highest drawing
 * id. A second pass copies the XML up to the marker and adds a paragraph carrying the captured
 * section. It then lets DocumentXmlWriter write the content, and copies the rest while marking
 * body-level sections as continuous. The writer's content types, relations and list ids are read
 * back afterwards for the caller.
 */
using Quaratia.DocumentModel.SpecGen;
using Quaratia.International;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.IO;

namespace Quaratia.Generators.FormattedDocument.Generators.DocxGenerator
{
    public class DocumentPartGenerator
    {
        public DocumentProperties DocProps { get; } = new DocumentProperties();
        private string _InputPath;
        private ContentTypes _ContentTypes;
        /// <summary>
        /// Drawing id handed to the writer; -1 until ScanDocument sets it to one past the highest
        /// docPr id found.
        /// </summary>
        private int _ImageId = -1;
        private readonly string _LegacyInsertionText;
        /// <summary>
        /// The marker is recognised in any of three forms: this fixed text, its localized form, or
        /// the legacy text passed to the constructor.
        /// </summary>
        private const string UNLOCALIZED_INSERTION_TEXT = "[[QUARATIA CONTENT]]";
        private static readonly string LOCALIZED_INSERTION_TEXT = Local.GetString(UNLOCALIZED_INSERTION_TEXT);
        private List<ListId> _ListIds;
        /// <summary>
        /// Raw XML of the captured sectPr, written inside the paragraph added before the generated
        /// content; null when no marker was found.
        /// </summary>
        private string _PrecedingSection;

        public DocumentPartGenerator(string inputPath, string outputPath, string legacyInsertionText)
        {
            InputPath = inputPath;
            OutputPath = outputPath;
            _LegacyInsertionText = legacyInsertionText;
        }   
       
        public string InputPath
        {
            get 
            {
                return _InputPath;
            }
            set
            {
                _InputPath = value;
            }
        }
        public string OutputPath { get; }
        public Document Document { get; set; }
        public IEnumerable<Relation> Relations { get; private set; }
        /// <summary>
        /// The first assignment keeps the given instance itself. Later assignments OR the JPEG,
        /// PNG, BMP, numbering and RTF flags into it, so once set those flags stay set.
        /// </summary>
        public ContentTypes ContentTypes
        {
            get
            {
                return _ContentTypes;
            }
            set
            {
                if (_ContentTypes == null)
                {
                    _ContentTypes = value;
                }
                else
                {
                    _ContentTypes.ContainsJpeg  = value.ContainsJpeg  || _ContentTypes.ContainsJpeg;
                    _ContentTypes.ContainsPng = value.ContainsPng || _ContentTypes.ContainsPng;
                    _ContentTypes.ContainsNumbering = value.ContainsNumbering || _ContentTypes.ContainsNumbering;
                    _ContentTypes.ContainsBmp = value.ContainsBmp || _ContentTypes.ContainsBmp;
                    _ContentTypes.ContainsRTF = value.ContainsRTF || _ContentTypes.ContainsRTF;
                }
            }
        }

        public int StartingListNumber { get; set; }

        public string TempDir { get; set; }

        public string WorkingPath { get; set; }

        public WordSpecOptions WordOptions { get; set; }

        public Dictionary<string, StyleDefinition> StyleDefintions { get; set; }

        public IEnumerable<ListId> ListIds
        {
            get
            {
                // Null until Generate has run the writer; after that, a copy of the writer's list
                // ids.
                return _ListIds;
            }
        }

        /// <summary>
        /// Stays OK, the enum's default value, unless Generate finds no marker.
        /// </summary>
        public DocumentPartStatus Status { get; private set; }

        public void Generate()
        {
            // Must run before the copy pass, which depends on the section XML, page properties and
            // image id collected here.
            ScanDocument();
            using (var reader = XmlReader.Create(_InputPath))
            {
                using (var writerStream = File.Create(OutputPath))
                {
                    using (var writer = new XmlRawWriter(writerStream))
                    {
                        using (var docWriter = new DocumentXmlWriter(writer))
                        {
                            // Copies everything before the marker. When the marker is missing, the
                            // whole part has already been copied and no content is inserted, but
                            // the remaining copy below still runs.
                            if (CopyPreInsertionId(writer, reader))
                            {
                                SetDocumentXmlWriterProperties(docWriter);
                                docWriter.Write();
                                docWriter.Flush();
                                // Read back only after the writer has flushed, so the results
                                // cover all of the inserted content.
                                GetDocumentXmlWriterProperties(docWriter);
                            }
                            else
                            {
                                Status = DocumentPartStatus.DidNotFindInsertionId;
                            }
                            CopyPostInsertionID(writer, reader);
                            writer.Flush();
                        }
                    }
                }
            }
            // All readers and writers are closed by now. The rewritten output replaces the input
            // file, so OutputPath only serves as a temporary location.
            File.Delete(_InputPath);
            File.Move(OutputPath, _InputPath);
        }

        private void GetDocumentXmlWriterProperties(DocumentXmlWriter docWriter)
        {
            ContentTypes = docWriter.ContentTypes;
            Relations = docWriter.Relations;
            _ListIds = new List<ListId>(docWriter.ListIds);
        }

        private void SetDocumentXmlWriterProperties(DocumentXmlWriter docWriter)
        {
            docWriter.DocumentProperties = DocProps;
            docWriter.TempDir = TempDir;
            docWriter.Document = Document;
            docWriter.SetFirstListId = StartingListNumber;
            docWriter.WorkingPath = WorkingPath;
            docWriter.ImageId = _ImageId;
            docWriter.WordOptions = WordOptions;
            docWriter.StyleDefinitions = StyleDefintions;
        }

        /// <summary>
        /// Called on each scanned node after the marker until it returns true, so only the first
        /// sectPr start tag after the marker is captured.
        /// </summary>
        private bool CheckForSectionProperties(XmlReader reader)
        {
            if (reader.IsStartElement() && reader.LocalName == "sectPr")
            {
                SetPrecedingSectionAndDocProps(reader);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Re-serializes the sectPr the reader is on, advancing the shared scan reader to its end
        /// tag and recording pgSz and pgMar values along the way. The captured copy also passes
        /// through AddContAttrToBodyLvlSect, so it gains the continuous section type.
        /// </summary>
        private void SetPrecedingSectionAndDocProps(XmlReader reader)
        {
            StringBuilder sb = new StringBuilder();
            using (var writer = new XmlRawWriter(sb))
            {
                var outOfParagraph = true;
                var inSectPr = true;
                writer.WriteShallowNode(reader);
                do
                {
                    reader.Read();
                    AddContAttrToBodyLvlSect(writer, reader, ref outOfParagraph, ref inSectPr);
                    writer.WriteShallowNode(reader);

                    switch (reader.LocalName)
                    {
                        case "pgSz":
                            StorePageSizeAttributes(reader);
                            break;
                        case "pgMar":
                            StorePageMarginAttributes(reader);
                            break;
                        default:
                            //Not worried about any other info
                            break;                      
                    }
                } while (reader.LocalName != "sectPr");
                writer.Flush();
                _PrecedingSection = sb.ToString();
            }
        }

        /// <summary>
        /// Each attribute is looked up by its literal w-prefixed name. A missing attribute keeps
        /// the current value, so values never seen stay -1. For example, w:top="1440" sets
        /// TopMargin to 1440.
        /// </summary>
        private void StorePageMarginAttributes(XmlReader reader)
        {
            DocProps.TopMargin = int.Parse(reader.GetAttribute("w:top") ?? DocProps.TopMargin.ToString());
            DocProps.RightMargin = int.Parse(reader.GetAttribute("w:right") ?? DocProps.RightMargin.ToString());
            DocProps.BottomMargin = int.Parse(reader.GetAttribute("w:bottom") ?? DocProps.BottomMargin.ToString());
            DocProps.LeftMargin = int.Parse(reader.GetAttribute("w:left") ?? DocProps.LeftMargin.ToString());
            DocProps.Gutter = int.Parse(reader.GetAttribute("w:gutter") ?? DocProps.Gutter.ToString());
            DocProps.Footer = int.Parse(reader.GetAttribute("w:footer") ?? DocProps.Footer.ToString());
            DocProps.Header = int.Parse(reader.GetAttribute("w:header") ?? DocProps.Header.ToString());
        }

        private void StorePageSizeAttributes(XmlReader reader)
        {
            DocProps.Width = int.Parse(reader.GetAttribute("w:w") ?? DocProps.Width.ToString());
            DocProps.Height = int.Parse(reader.GetAttribute("w:h") ?? DocProps.Height.ToString());
            // Landscape is only ever set to true here, never back to false.
            if (reader.GetAttribute("w:orient") != null && reader.GetAttribute("w:orient") == "landscape")
            {
                DocProps.Landscape = true;
            }
        }

        /// <summary>
        /// A single read-only pass over the input that notes when the marker has been seen,
        /// collects every docPr id and captures the first section after the marker.
        /// </summary>
        private void ScanDocument()
        {
            var docPrIds = new List<int>();
            using (var reader = XmlReader.Create(_InputPath))
            {
                var insertionFound = false;
                var docPropsFound = false;
                while (reader.Read())
                {
                    if (reader.HasValue && IsInsertiontext(reader.Value))
                    {
                        insertionFound = true;
                    }
                    if (reader.LocalName.Equals("docPr") && reader.HasAttributes)
                    {
                        // Each docPr element with attributes must carry an integer id, otherwise
                        // parsing throws.
                        docPrIds.Add(int.Parse(reader.GetAttribute("id")));
                    }
                    if (insertionFound && !docPropsFound)
                    {
                        docPropsFound = CheckForSectionProperties(reader);
                    }
                }
                _ImageId = FindNextHighestInt(docPrIds);
            }                
        }

        /// <summary>
        /// Returns the largest value plus one, or 0 for an empty sequence; for example, ids 3, 1
        /// and 7 give 8.
        /// </summary>
        private static int FindNextHighestInt(IEnumerable<int> ints)
        {
            var sortedInts = new List<int>(ints);
            sortedInts.Sort();
            if (sortedInts.Count > 0)
            {
                return sortedInts[sortedInts.Count-1] + 1;
            }
            return 0;
        }
        
        /// <summary>
        /// Copies nodes verbatim until the marker text node, which is itself not written. It then
        /// writes the nodes that follow the marker and emits the section paragraph before returning
        /// true.
        /// </summary>
        private bool CopyPreInsertionId(XmlRawWriter writer, XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.HasValue && IsInsertiontext(reader.Value))
                {
                    reader.Read();
                    WriteUpToBodyLvlOrStartTag(writer, reader);
                    WritePrecedingSectionProperties(writer);
                    writer.Flush();
                    return true;
                }
                writer.WriteShallowNode(reader);
            }
            writer.Flush();
            return false;
        }

        private bool IsInsertiontext(string text)
        {
            return text == UNLOCALIZED_INSERTION_TEXT || text == LOCALIZED_INSERTION_TEXT || text == _LegacyInsertionText;
        }

        /// <summary>
        /// Writes the nodes following the marker, such as the end tags of its run and paragraph. It
        /// stops when the reader stands on a start element or a body node, which is left for
        /// CopyPostInsertionID.
        /// </summary>
        private static void WriteUpToBodyLvlOrStartTag(XmlRawWriter writer, XmlReader reader)
        {
            while(!reader.IsStartElement() && reader.LocalName != "body")
            {
                writer.WriteShallowNode(reader);
                reader.Read();
            }
        }
        
        /// <summary>
        /// Adds a paragraph whose pPr holds the captured sectPr, so the content up to this point
        /// ends a section using the page settings found after the marker.
        /// </summary>
        public void WritePrecedingSectionProperties(XmlRawWriter writer)
        {
            writer.WriteStartElementWord("p");
            writer.WriteStartElementWord("pPr");
            writer.WriteRaw(_PrecedingSection);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Copies the rest of the part, starting with the node the pre-insertion pass stopped on,
        /// which is written before reading on. inSectPr starts true when that node is itself a
        /// sectPr.
        /// </summary>
        private void CopyPostInsertionID(XmlRawWriter writer, XmlReader reader)
        {
            var outOfParagraph = true;
            var inSectPr = reader.LocalName == "sectPr";
            writer.WriteShallowNode(reader);
            while (reader.Read())
            {
                AddContAttrToBodyLvlSect(writer, reader, ref outOfParagraph, ref inSectPr);              
                writer.WriteShallowNode(reader);
            }
        }

        /// <summary>
        /// Inserts a w:type element with w:val continuous before the first child of a body-level
        /// sectPr that is not a *Reference element, once per section. Sections inside an open
        /// paragraph are left alone because outOfParagraph is false there. For example, with sectPr
        /// &gt; headerReference, pgSz, the type is written just before pgSz.
        /// </summary>
        private static void AddContAttrToBodyLvlSect(XmlRawWriter writer, XmlReader reader, ref bool outOfParagraph, ref bool inSectPr)
        {
            if (reader.LocalName == "sectPr")
            {
                inSectPr = reader.IsStartElement();
            }
            if (reader.LocalName == "p")
            {
                // False after a non-empty p start tag; true again at its end tag or at a
                // self-closing p.
                outOfParagraph = !reader.IsStartElement() || reader.IsEmptyElement;
            }
            if (inSectPr && outOfParagraph && reader.NodeType == XmlNodeType.Element && reader.LocalName != "sectPr" && !reader.LocalName.EndsWith("Reference"))
            {
                writer.WriteStartElementWord("type");
                writer.WriteAttributeStringWord("val", "continuous");
                writer.WriteEndElement();
                inSectPr = false;
                // An existing type child is skipped, so the continuous type written above replaces
                // it.
                if (reader.LocalName == "type")
                    reader.Skip();
            }
        }
        public enum DocumentPartStatus
        {
            OK,
            DidNotFindInsertionId
        }
    }
}
