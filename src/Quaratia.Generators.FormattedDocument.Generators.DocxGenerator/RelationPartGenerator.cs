namespace Quaratia.Generators.FormattedDocument.Generators.DocxGenerator
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;
    using System.Xml.XPath;
    using System.IO;

    public class RelationPartGenerator
    {
        private List<Relation> _Relations = new List<Relation>();

        public RelationPartGenerator(string inputPath, string outputPath)
        {
            InputPath = inputPath;
            OutputPath = outputPath;
        }

        public IEnumerable<Relation> Relations
        {
            get { return _Relations; }
            // Copies the given sequence so later changes to it don't affect this list; null
            // becomes an empty list.
            set { _Relations = value != null ? new List<Relation>(value) : new List<Relation>(); }
        }

        public string InputPath { get; }

        public string OutputPath { get; }

        public void Add(Relation rel)
        {
            if (rel != null)
                _Relations.Add(rel);
        }

        /// <summary>
        /// Replaces the part at InputPath with its original relationships plus those added here;
        /// OutputPath serves only as a temporary file.
        /// </summary>
        public void Generate()
        {
            //Use XPath to load the relations and append the values into the part.
            var pkgPart = new XmlDocument();
            using (var originalFile = File.Open(InputPath, FileMode.Open))
            {
                pkgPart.Load(originalFile);

                var navigator = pkgPart.CreateNavigator();
                WriteRelationTypes(navigator);
                //writes the updated relationships back to the package part
                pkgPart.Save(OutputPath);
            }
            // File.Move fails if the destination exists, so the original is deleted first.
            File.Delete(InputPath);
            File.Move(OutputPath, InputPath);
        }

        private void WriteRelationTypes(XPathNavigator navigator)
        {
            // Moves from the document node to the root element so new relationships are appended
            // as its children.
            navigator.MoveToChild(XPathNodeType.Element);

            // Auto conformance and no declaration let each Relationship be written as a standalone
            // fragment that AppendChild can parse.
            var relationWriterSettings = new XmlWriterSettings
                                             {
                                                 ConformanceLevel = ConformanceLevel.Auto,
                                                 OmitXmlDeclaration = true
                                             };

            foreach (Relation current in _Relations)
            {
                var relationBuilder = new StringBuilder();
                var associationWriter = XmlWriter.Create(relationBuilder, relationWriterSettings);
                associationWriter.WriteStartElement("Relationship");
                associationWriter.WriteAttributeString("Id", current.ID);
                associationWriter.WriteAttributeString("Type",
                                                       "http://schemas.openxmlformats.org/officeDocument/2006/relationships/" +
                                                       current.GetTypeString());
                associationWriter.WriteAttributeString("Target", current.Path);
                
                // Only hyperlinks and RTF chunks get an explicit TargetMode; other types omit the
                // attribute.
                if (current.RelationType.Equals(RelationType.Hyperlink))
                    associationWriter.WriteAttributeString("TargetMode", "External");
                else if (current.RelationType.Equals(RelationType.RTF))
                    associationWriter.WriteAttributeString("TargetMode", "Internal");
                
                associationWriter.WriteEndElement();
                associationWriter.Flush();
                associationWriter.Close();

                navigator.AppendChild(relationBuilder.ToString());
            }
        }
    }
}
