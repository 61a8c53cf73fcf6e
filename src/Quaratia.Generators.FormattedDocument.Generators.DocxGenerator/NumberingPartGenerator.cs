/*
 * Writes the numbering part of a .docx, either as a new numbering.xml or as a copy of the existing
 * one with extra definitions spliced in. Two empty abstractNum entries are added: the bullet one
 * at the abstract counter and the numbered one at counter+1. Each ListId gets a num entry that
 * points at one of them, and its nine lvlOverride levels carry the real formatting. For an
 * existing part, FirstFreeListIdNum must be read before Generate, because that scan also sets the
 * abstract counter; ListIDs must also be set before Generate.
 */
namespace Quaratia.Generators.FormattedDocument.Generators.DocxGenerator
{
    using System.Collections.Generic;
    using System.Text;
    using System.Xml;
    using System.IO;

    internal class NumberingPartGenerator
    {
        private enum NumberingType {TrailingDecimalParens, Bullet};

        /// <summary>
        /// Copy of the list ids to write, kept in the order given.
        /// </summary>
        private List<ListId> _ListIds;
        /// <summary>
        /// -1 means the input has not been scanned yet; FindAvailableListIDs replaces both with
        /// values of at least 1.
        /// </summary>
        private int _FirstAvailableId = -1;
        private int _AbstractIdCounter = -1;

        /// <summary>
        /// Writes one level override of a num element from the current property values; the caller
        /// sets the properties before each Write.
        /// </summary>
        private class NumberingLevelWriter
        {
            public enum NumberingFormat {LowerRoman, LowerLetter, Decimal, Bullet};
            public enum NumberingText {TrailingPeriod, TrailingParen, SurroundingParens, Bullet};
            public enum NumberingJustification {Left, Center};

            private readonly XmlRawWriter _Writer;

            public int Indentation { get; set; }
            public NumberingText Text { get; set; }
            public NumberingJustification Justification { get; set; }
            public NumberingFormat Format { get; set; }

            public NumberingLevelWriter(XmlRawWriter writer)
            {
                _Writer = writer;
            }

            /// <summary>
            /// Emits lvlOverride with startOverride 1, so this level counts from 1 for this list,
            /// followed by a full lvl definition. The two final closes end lvl and then
            /// lvlOverride.
            /// </summary>
            public void Write(int level)
            {
                _Writer.WriteStartElementWord("lvlOverride");
                _Writer.WriteAttributeStringWord("ilvl", level.ToString());

                _Writer.WriteStartElementWord("startOverride");
                _Writer.WriteAttributeStringWord("val", "1");
                _Writer.WriteEndElement();

                _Writer.WriteStartElementWord("lvl");
                _Writer.WriteAttributeStringWord("ilvl", level.ToString());

                WriteNumberingFormatElement(_Writer, Format);
                WriteNumberingLevelTextElement(_Writer, level, Text);
                WriteNumberingJustificationElement(_Writer, Justification);

                _Writer.WriteStartElementWord("pPr");
                WriteNumberingIndentationElement(_Writer, Indentation);
                _Writer.WriteEndElement();

                _Writer.WriteEndElement();
                _Writer.WriteEndElement();
            }
        
            /// <summary>
            /// The %n placeholder names the counter of level n counted from one, so level 0 uses
            /// %1, and level 2 with TrailingParen gives "%3)". A value not matched leaves lvlText
            /// without val.
            /// </summary>
            private static void WriteNumberingLevelTextElement(XmlRawWriter writer, int level, NumberingText numberingText)
            {
                writer.WriteStartElementWord("lvlText");
                switch (numberingText)
                {
                    case NumberingText.TrailingParen:
                    {
                        writer.WriteAttributeStringWord("val", "%" + (level + 1) + ")");
                        break;
                    }
                    case NumberingText.TrailingPeriod:
                    {
                        writer.WriteAttributeStringWord("val", "%" + (level + 1) + ".");
                        break;
                    }
                    case NumberingText.SurroundingParens:
                    {
                        writer.WriteAttributeStringWord("val", "(%" + (level + 1) + ")");
                        break;
                    }
                    case NumberingText.Bullet:
                    {
                        writer.WriteAttributeStringWord("val", "\u2022");
                        break;
                    }
                }
                writer.WriteEndElement();
            }

            /// <summary>
            /// Maps the format enum to the WordprocessingML numFmt value.
            /// </summary>
            private static void WriteNumberingFormatElement(XmlRawWriter writer, NumberingFormat numberingFormat)
            {
                writer.WriteStartElementWord("numFmt");
                switch (numberingFormat)
                {
                    case NumberingFormat.Decimal:
                    {
                        writer.WriteAttributeStringWord("val", "decimal");
                        break;
                    }
                    case NumberingFormat.LowerLetter:
                    {
                        writer.WriteAttributeStringWord("val", "lowerLetter");
                        break;
                    }
                    case NumberingFormat.LowerRoman:
                    {
                        writer.WriteAttributeStringWord("val", "lowerRoman");
                        break;
                    }
                    case NumberingFormat.Bullet:
                    {
                        writer.WriteAttributeStringWord("val", "bullet");
                        break;
                    }
                }
                writer.WriteEndElement();
            }

            private static void WriteNumberingJustificationElement(XmlRawWriter writer, NumberingJustification numberingJustification)
            {
                writer.WriteStartElementWord("lvlJc");
                switch (numberingJustification)
                {
                    case NumberingJustification.Left:
                    {
                        writer.WriteAttributeStringWord("val", "left");
                        break;
                    }
                    case NumberingJustification.Center:
                    {
                        writer.WriteAttributeStringWord("val", "center");
                        break;
                    }
                }
                writer.WriteEndElement();
            }

            /// <summary>
            /// left is the text indent in twentieths of a point; the hanging 360 pulls the first
            /// line back so the number sits left of the text.
            /// </summary>
            private static void WriteNumberingIndentationElement(XmlRawWriter writer, int indentation)
            {
                writer.WriteStartElementWord("ind");
                writer.WriteAttributeStringWord("left", indentation.ToString());
                writer.WriteAttributeStringWord("hanging", "360");
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Used when the package already has a numbering part: InputPath is read and later replaced
        /// by the output.
        /// </summary>
        public NumberingPartGenerator(string input, string output)
        {
            InputPath = input;
            OutputPath = output;
        }

        /// <summary>
        /// Used for a new part: InputPath stays null, so FirstFreeListIdNum returns 1 and Generate
        /// writes a fresh document.
        /// </summary>
        public NumberingPartGenerator(string output)
        {
            OutputPath = output;
        }

        public string InputPath { get; }

        public string OutputPath { get; }

        /// <summary>
        /// Without an input part, ids start at 1; otherwise the input is scanned once and its
        /// highest numId plus one is returned.
        /// </summary>
        public int FirstFreeListIdNum
        {
            get
            {
                if (InputPath == null)
                    return 1;
                FindAvailableListIDs();
                return _FirstAvailableId;
            }
        }

        /// <summary>
        /// Set only by GenerateNewNumberingPart; an existing part leaves it null.
        /// </summary>
        public Relation Relation { get; private set; }

        public IEnumerable<ListId> ListIDs
        {
            // A null value becomes an empty list, so no num elements are written.
            set { _ListIds = value != null ? new List<ListId>(value) : new List<ListId>(); }
        }

        /// <summary>
        /// For an existing part the output goes to the temp path, then the original is deleted and
        /// the temp file is moved into its place, so the final part keeps its original name.
        /// </summary>
        public void Generate()
        {
            using var outputStream = File.Create(OutputPath);
            if (InputPath == null)
            {
                GenerateNewNumberingPart(outputStream);
                outputStream.Close();
                return;
            }
            
            ExistingNumberingPartInsertion(outputStream);
            outputStream.Close();
            File.Delete(InputPath);
            File.Move(OutputPath, InputPath);
        }
        
        /// <summary>
        /// Start and end tags are both visited; end tags carry no attributes, so HasAttributes
        /// keeps only start tags. Attributes are looked up by their qualified w: names. E.g. numIds
        /// 1, 3, 2 sort to 1, 2, 3 and give a first free id of 4; no abstractNum at all gives an
        /// abstract counter of 1.
        /// </summary>
        private void FindAvailableListIDs()
        {
            // Cached: a second read of FirstFreeListIdNum does not reopen the file.
            if (_FirstAvailableId == -1)
            {
                List<int> abstractIds = new List<int>();
                List<int> numIds = new List<int>();

                using (var docStream = File.Open(InputPath, FileMode.Open))
                {
                    var xmlReader = XmlReader.Create(docStream);

                    while (xmlReader.Read())
                    {
                        if (xmlReader.LocalName.Equals("abstractNum") && xmlReader.HasAttributes)
                            abstractIds.Add(int.Parse(xmlReader.GetAttribute("w:abstractNumId")));
                        if (xmlReader.LocalName.Equals("num")
                            && xmlReader.HasAttributes)
                            numIds.Add(int.Parse(xmlReader.GetAttribute("w:numId")));
                        // get the last abstract Id and last numId from the file.  
                    }
                }

                abstractIds.Sort();
                numIds.Sort();

                if (abstractIds.Count > 0)
                    _AbstractIdCounter = abstractIds[abstractIds.Count - 1] + 1;
                else
                    _AbstractIdCounter = 1;

                if (numIds.Count > 0)
                    _FirstAvailableId = numIds[numIds.Count - 1] + 1;
                else
                    _FirstAvailableId = 1;
            }
        }

        private void GenerateNewNumberingPart(FileStream outputStream)
        {
            var outputWriterSettings = new XmlWriterSettings
            {
                ConformanceLevel = ConformanceLevel.Auto
            };

            var xmlWriter = XmlWriter.Create(outputStream, outputWriterSettings);

            // A fresh part has no abstract ids yet, so the two added ones become 0 and 1.
            _AbstractIdCounter = 0;

            xmlWriter.WriteStartDocument();
            // Root element in the WordprocessingML namespace under the w prefix; the r and v
            // declarations follow as attributes on it.
            xmlWriter.WriteStartElement("w", "numbering", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            // finish opening the ELement  
            xmlWriter.WriteAttributeString("xmlns", "r", null, "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            xmlWriter.WriteAttributeString("xmlns", "v", null, "urn:schemas-microsoft-com:vml");
            // Both strings go in as raw text between the root's start and end tags, with the
            // abstractNum entries first.
            xmlWriter.WriteRaw(WriteAbstractNumberingItems());
            xmlWriter.WriteRaw(WriteNumberingItems());
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
            xmlWriter.Flush();

            // The relation target is the bare file name, which DocxGenerator adds to the
            // document's relationships.
            Relation = new Relation {Path = Path.GetFileName(OutputPath), RelationType = RelationType.Numbering, ID = DocxGenerator.GenerateRelId()};
        }

        /// <summary>
        /// Copies the input node by node, inserting the abstractNum entries right after the
        /// numbering start tag and the num entries right before its end tag. The new abstractNums
        /// therefore precede the existing children and the new nums follow them.
        /// </summary>
        private void ExistingNumberingPartInsertion(FileStream outputStream)
        {
            var readerSettings = new XmlReaderSettings
            {
                CloseInput = true
            };
    
            var rawWriter = new XmlRawWriter(outputStream);

            using (Stream originalFile = File.Open(InputPath, FileMode.Open))
            {
                var xmlReader = XmlReader.Create(originalFile, readerSettings);

                while (xmlReader.Read())
                {
                    if (xmlReader.IsStartElement() && xmlReader.LocalName == "numbering")
                    {
                        rawWriter.WriteShallowNode(xmlReader);
                        //For bullet stuff to appear before the Numbering elements.
                        rawWriter.WriteRaw(WriteAbstractNumberingItems());
                    }
                    else if (xmlReader.LocalName == "numbering")
                    {
                        // Reached on the numbering end tag, since start tags were caught by the
                        // first branch; the nums are written before the tag is copied.
                        rawWriter.WriteRaw(WriteNumberingItems());
                        rawWriter.WriteShallowNode(xmlReader);
                    }
                    else
                        rawWriter.WriteShallowNode(xmlReader);
                }

                rawWriter.Flush();
            }
        }

        /// <summary>
        /// Both entries hold only their id; with a counter of 4 they are abstractNum 4 for bullets
        /// and 5 for numbered lists. The field itself is not advanced, so WriteNumberingItems
        /// computes the same two ids.
        /// </summary>
        private string WriteAbstractNumberingItems()
        {
            var creator = new StringBuilder();
            var idNumber = _AbstractIdCounter;

            creator.Append(CreateAbstractNumberingElement(idNumber++));
            creator.Append(CreateAbstractNumberingElement(idNumber++));

            return creator.ToString();
        }

        private string WriteNumberingItems()
        {
            var creator = new StringBuilder();
            var abstractIdCounter = _AbstractIdCounter;

            // Bullet lists point at the counter and numbered ones at counter+1, matching
            // WriteAbstractNumberingItems. Since Numbered is always the opposite of Bullet, each
            // list yields exactly one num.
            foreach (var listId in _ListIds)
            {
                if (listId.Bullet)
                    creator.Append(CreateNumElement(listId.IdNumber, abstractIdCounter, NumberingType.Bullet));
                else if (listId.Numbered)
                    creator.Append(CreateNumElement(listId.IdNumber, abstractIdCounter + 1, NumberingType.TrailingDecimalParens));
            }

            return creator.ToString();
        }

        private string CreateAbstractNumberingElement(int abstractId)
        {
            var abstractNumBuilder = new StringBuilder();
            var abstractWriter = new XmlRawWriter(abstractNumBuilder);

            abstractWriter.WriteStartElementWord("abstractNum");
            abstractWriter.WriteAttributeStringWord("abstractNumId", abstractId.ToString());
            abstractWriter.WriteEndElement();

            abstractWriter.Flush();

            return abstractNumBuilder.ToString();
        }

        /// <summary>
        /// Produces a num element with its numId, its abstractNumId link and nine level overrides,
        /// serialized to a string for raw insertion.
        /// </summary>
        private string CreateNumElement(int id, int abstractId, NumberingType numberingType)
        {
            var numBuilder = new StringBuilder();
            var numWriter = new XmlRawWriter(numBuilder);
            numWriter.WriteStartElementWord("num");
            numWriter.WriteAttributeStringWord("numId", id.ToString());
            numWriter.WriteStartElementWord("abstractNumId");
            numWriter.WriteAttributeStringWord("val", abstractId.ToString());
            numWriter.WriteEndElement();
            WriteNumberingDefinition(numWriter, numberingType);
            numWriter.WriteEndElement();
            numWriter.Flush();

            return numBuilder.ToString();
        }

        /// <summary>
        /// Writes levels 0 to 8, all left-justified, with the indent growing 360 per level, e.g.
        /// 360 at level 0 and 3240 at level 8. Numbered lists use decimals with a trailing
        /// parenthesis; bullet lists use a bullet character.
        /// </summary>
        private static void WriteNumberingDefinition(XmlRawWriter xmlWriter, NumberingType numberingType)
        {
            var levelWriter = new NumberingLevelWriter(xmlWriter)
            {
                Justification = NumberingLevelWriter.NumberingJustification.Left
            };

            for (var level = 0; level < 9; level++)
            {
                if (numberingType == NumberingType.TrailingDecimalParens)
                {
                    levelWriter.Format = NumberingLevelWriter.NumberingFormat.Decimal;
                    levelWriter.Text = NumberingLevelWriter.NumberingText.TrailingParen;
                    levelWriter.Indentation = 360 * (level + 1);
                    levelWriter.Write(level);
                }
                else if (numberingType == NumberingType.Bullet)
                {
                    levelWriter.Format = NumberingLevelWriter.NumberingFormat.Bullet;
                    levelWriter.Text = NumberingLevelWriter.NumberingText.Bullet;
                    levelWriter.Indentation = 360 * (level + 1);
                    levelWriter.Write(level);
                }
            }
        }
    }
}
