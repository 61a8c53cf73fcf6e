using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace Quaratia.Generators.FormattedDocument.Generators.DocxGenerator
{
    /// <summary>
    /// Adds Default content-type entries for the image and RTF extensions the generated body uses
    /// to a content-types XML file, then writes the result back over the input file.
    /// </summary>
    internal class ContentTypesPartGenerator
    {
        private ContentTypes _ContentTypes;
        private bool _JpgAlreadyExists = false;
        private bool _PngAlreadyExists = false;
        private bool _BmpAlreadyExists = false;
        private bool _RtfAlreadyExists = false;
        public ContentTypesPartGenerator(string inputPath, string outputPath)
        {
            InputPath = inputPath;
            OutputPath = outputPath;
        }

        public ContentTypes ContentTypes
        {
            get 
            { 
                return _ContentTypes; 
            }
            set
            { 
                // The first assignment keeps the object itself. Later assignments OR each flag
                // into it, so a flag that any part set stays set.
                if (_ContentTypes == null)
                {
                    _ContentTypes = value;
                }
                else
                {
                    _ContentTypes.ContainsJpeg = value.ContainsJpeg || _ContentTypes.ContainsJpeg;
                    _ContentTypes.ContainsPng = value.ContainsPng || _ContentTypes.ContainsPng;
                    _ContentTypes.ContainsNumbering = value.ContainsNumbering || _ContentTypes.ContainsNumbering;
                    _ContentTypes.ContainsBmp = value.ContainsBmp || _ContentTypes.ContainsBmp;
                    _ContentTypes.ContainsRTF = value.ContainsRTF || _ContentTypes.ContainsRTF;
                }
            }
        }
        
        public string InputPath { get; }
        public string OutputPath { get; }
      
        /// <summary>
        /// OutputPath must differ from InputPath, because the input file is still open while the
        /// document is saved. The input is deleted before the move because File.Move throws when
        /// the destination exists.
        /// </summary>
        public void Generate()
        {
            XmlDocument doc = new XmlDocument();
            using (var myInput = File.Open(InputPath, FileMode.Open))
            {
                doc.Load(myInput);
                XPathNavigator navigator = doc.CreateNavigator();
                WriteContentTypes(navigator);
                doc.Save(OutputPath);
            }
            File.Delete(InputPath);
            File.Move(OutputPath, InputPath);
        } 

        private void WriteContentTypes(XPathNavigator navigator)
        {
            StringBuilder returnStringBuilder = new StringBuilder();
            // Auto conformance and no declaration let the writer emit several sibling elements as
            // a fragment, which is appended as children of the root.
            XmlWriterSettings settings = new XmlWriterSettings() {ConformanceLevel = ConformanceLevel.Auto, OmitXmlDeclaration = true };
            XmlWriter writer = XmlWriter.Create(returnStringBuilder, settings);
            // Moves to the root element. Its children are scanned, and the new entries are
            // appended to it.
            navigator.MoveToChild(XPathNodeType.Element);
            // The scan must run before writing, so an extension the file already declares is not
            // added a second time.
            CheckForExistingExtensions(navigator);
            WriteTypesThatDontExist(writer);
            writer.Flush();
            writer.Close();
            navigator.AppendChild(returnStringBuilder.ToString());
        }

        private void WriteTypesThatDontExist(XmlWriter writer)
        {            
            // ContentTypes must have been set before Generate; each check here dereferences it.
            if (_ContentTypes.ContainsJpeg && !_JpgAlreadyExists)
            {
                writer.WriteStartElement("Default");
                writer.WriteAttributeString("Extension", "jpg");
                writer.WriteAttributeString("ContentType", "image/jpeg");
                writer.WriteEndElement();
            }
            if (_ContentTypes.ContainsPng && !_PngAlreadyExists)
            {
                writer.WriteStartElement("Default");
                writer.WriteAttributeString("Extension", "png");
                writer.WriteAttributeString("ContentType", "image/png");
                writer.WriteEndElement();
            }
            if (_ContentTypes.ContainsBmp && !_BmpAlreadyExists)
            {
                writer.WriteStartElement("Default");
                writer.WriteAttributeString("Extension", "bmp");
                writer.WriteAttributeString("ContentType", "image/bmp");
                writer.WriteEndElement();
            }
            if (_ContentTypes.ContainsRTF && !_RtfAlreadyExists)
            {
                writer.WriteStartElement("Default");
                writer.WriteAttributeString("Extension", "rtf");
                writer.WriteAttributeString("ContentType", "application/rtf");
                writer.WriteEndElement();
            }
            if (!_ContentTypes.ContainsNumbering)
            {
                writer.WriteStartElement("Override");
                writer.WriteAttributeString("PartName", "/word/numbering.xml");
                writer.WriteAttributeString("ContentType", "application/vnd.openxmlformats-officedocument.wordprocessingml.numbering+xml");
                writer.WriteEndElement();
            }
        }

        private void CheckForExistingExtensions(XPathNavigator navigator)
        {
            foreach (XPathNavigator child in navigator.SelectChildren(XPathNodeType.Element))
            {
                if (child.LocalName == "Default")
                {
                    // The extension match is case-sensitive, so "JPG" does not count as an
                    // existing jpg entry.
                    switch(child.GetAttribute("Extension", ""))
                    {
                        case "jpg":
                            _JpgAlreadyExists = true;
                            break;
                        case "png":
                            _PngAlreadyExists = true;
                            break;
                        case "bmp":
                            _BmpAlreadyExists = true;
                            break;
                        case "rtf":
                            _RtfAlreadyExists = true;
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
}
