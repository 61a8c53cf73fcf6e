/*
 * Serializes a document model into WordprocessingML body markup through an XmlRawWriter, and
 * collects what the surrounding package needs: relationships for images and RTF chunks,
 * content-type flags, and list numbering ids. Write walks each section's blocks and sends
 * paragraphs, headings, tables, RTF blocks and lists to their writers, then closes the section
 * with a properties paragraph. Inline content (runs, tabs, breaks and images) is written per
 * paragraph. Nested lists are tracked on a stack so that deeper items get a higher level, and each
 * finished list is collected in ListIds. External files are copied or moved into
 * TempDir/WorkingPath under generated names, so Document, WordOptions, DocumentProperties, TempDir
 * and WorkingPath must all be set before Write.
 */
#region using
using System;
using System.Collections.Generic;
using System.IO;
using Quaratia.DocumentModel.SpecGen;
using Quaratia.Generators.FormattedDocument.SpecModel;
using Quaratia.Platform;
using Quaratia.Platform.Drawing;

#endregion

namespace Quaratia.Generators.FormattedDocument.Generators.DocxGenerator
{
    public class DocumentXmlWriter : IDisposable
    {
        #region Properties

        /// <summary>
        /// Root of the model that Write walks. It must be set before Write, because Write reads its
        /// Sections directly.
        /// </summary>
        public Document Document { get; set; }
        /// <summary>
        /// Flags set while writing (RTF, PNG, JPEG) record which file types the package content
        /// types must declare.
        /// </summary>
        public ContentTypes ContentTypes { get; } = new ContentTypes();

        /// <summary>
        /// Every relationship created for an embedded image or RTF chunk, in creation order. Each
        /// ID comes from DocxGenerator.GenerateRelId.
        /// </summary>
        public IEnumerable<Relation> Relations => _Relations;

        /// <summary>
        /// Word styles keyed by name with spaces removed. A style is applied only when its key is
        /// present here, and then only if its Type matches the element: "paragraph" for pPr and
        /// "character" for rPr.
        /// </summary>
        public Dictionary<string, StyleDefinition> StyleDefinitions { get; set; } = new Dictionary<string, StyleDefinition>();

        /// <summary>
        /// Seeds the id written into docPr and cNvPr for the next image. It is incremented after
        /// each image, so ids run consecutively from the seed, and if the seed is never set the
        /// first image gets -1.
        /// </summary>
        public int ImageId
        {
            set { _ImageId = value; }
        }

        /// <summary>
        /// TempDir and WorkingPath are combined to form the folder that receives copied RTF files
        /// and stored images.
        /// </summary>
        public string TempDir { get; set; }
        public string WorkingPath { get; set; }

        /// <summary>
        /// Supplies every Word style name the writer uses. Spaces are stripped from these names
        /// before they are looked up or written.
        /// </summary>
        public WordSpecOptions WordOptions { get; set; }

        /// <summary>
        /// Assigns a static counter on ListId, so it affects every ListId created after it, not
        /// only the ones this writer creates.
        /// </summary>
        public int SetFirstListId
        {
            set { ListId.InitializeIdNumberCounter = value; }
        }

        /// <summary>
        /// Lists are added when they finish, so an inner list appears before the list that contains
        /// it.
        /// </summary>
        public IEnumerable<ListId> ListIds => _ListIds;

        /// <summary>
        /// Page size, orientation and margins. Every section's properties read these, so the value
        /// must be set before Write or section output fails.
        /// </summary>
        public DocumentProperties DocumentProperties
        {
            set { _DocProps = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The raw writer is owned by this instance from here on: Flush, Close and Dispose all
        /// forward to it.
        /// </summary>
        public DocumentXmlWriter(XmlRawWriter writer)
        {
            _Writer = writer;
        }

        /// <summary>
        /// Writes sections in order. Each one ends with its own properties paragraph, so section
        /// breaks follow their content.
        /// </summary>
        public void Write()
        {
            foreach(Section s in Document.Sections)
                WriteSection(s);
        }

        public void Flush()
        {
            _Writer.Flush();
        }

        #endregion

        #region Methods

        #region General XML Write

        /// <summary>
        /// The properties paragraph comes after the blocks, so the sectPr closes the content that
        /// precedes it.
        /// </summary>
        private void WriteSection(Section s)
        {
            WriteBlockElementLevel(s.Blocks);
            WriteSectionPropertiesTag(s);
        }

        /// <summary>
        /// The sectPr is wrapped in an otherwise empty paragraph's pPr, which gives each section a
        /// separate section break of type continuous.
        /// </summary>
        private void WriteSectionPropertiesTag(Section s)
        {
            _Writer.WriteStartElementWord("p");
            _Writer.WriteStartElementWord("pPr");
            _Writer.WriteStartElementWord("sectPr");

            // write number of columns
            if(s.NumCols > 1)
            {
                // The column layout is written only for more than one column. equalWidth 0 makes
                // Word use the explicit widths, so ColWidths must hold at least NumCols entries.
                _Writer.WriteStartElementWord("cols");

                _Writer.WriteAttributeStringWord("num", s.NumCols.ToString());
                _Writer.WriteAttributeStringWord("equalWidth", "0");

                List<int> widths = s.ColWidths;

                for(int i = 0; i < s.NumCols; i++)
                {
                    _Writer.WriteStartElementWord("col");
                    _Writer.WriteAttributeStringWord("w", widths[i].ToString());
                    // Spacing of 720 is written after every column except the last. For example,
                    // with NumCols 3, columns 0 and 1 get it and column 2 does not.
                    if(i < s.NumCols - 1)
                        _Writer.WriteAttributeStringWord("space", "720");
                    _Writer.WriteEndElement();
                }

                _Writer.WriteEndElement();
            }

            // width and height of pages
            _Writer.WriteStartElementWord("pgSz");
            // Page size and margins come from the shared document properties, not from the
            // section, so every section gets the same page setup.
            if(_DocProps.Landscape)
                _Writer.WriteAttributeStringWord("orient", "landscape");

            _Writer.WriteAttributeStringWord("w", _DocProps.Width.ToString());
            _Writer.WriteAttributeStringWord("h", _DocProps.Height.ToString());
            _Writer.WriteEndElement();

            // page margins
            _Writer.WriteStartElementWord("pgMar");
            _Writer.WriteAttributeStringWord("top", _DocProps.TopMargin.ToString());
            _Writer.WriteAttributeStringWord("bottom", _DocProps.BottomMargin.ToString());
            _Writer.WriteAttributeStringWord("right", _DocProps.RightMargin.ToString());
            _Writer.WriteAttributeStringWord("left", _DocProps.LeftMargin.ToString());
            _Writer.WriteAttributeStringWord("header", _DocProps.Header.ToString());
            _Writer.WriteAttributeStringWord("footer", _DocProps.Footer.ToString());
            _Writer.WriteAttributeStringWord("gutter", _DocProps.Gutter.ToString());
            _Writer.WriteEndElement();

            // continuous break
            WriteElementStringWithAttributes("type", "val", "continuous");

            // These three calls close sectPr, pPr and p, in reverse order of opening.
            _Writer.WriteEndElement();
            _Writer.WriteEndElement();
            _Writer.WriteEndElement();
        }

        /// <summary>
        /// Dispatches each block by its runtime type; blocks of any other type are skipped. A list
        /// pushes a new numbering id, recurses into its items and then moves the id to _ListIds, so
        /// paragraphs inside the list see a non-empty stack.
        /// </summary>
        private void WriteBlockElementLevel(IEnumerable<BlockElement> paragraphs)
        {
            foreach(var block in paragraphs)
                if(block is Paragraph)
                    WriteParagraph(block as Paragraph);
                else if(block is SpecTable)
                    WriteTable(block as SpecTable);
                else if(block is Heading)
                    WriteHeading(block as Heading);
                else if(block is RtfBlock)
                    WriteRTFBlock(block as RtfBlock);
                else if(block is List)
                {
                    List list = block as List;

                    // Bulleted lists get a bullet id and every other style gets a numbered id. The
                    // stack depth at this point decides the ilvl of the list's items.
                    _ListItemStack.Push(list.ListStyle.Equals(ListStyle.Bulleted) ? ListId.CreateBulletListId() : ListId.CreateNumberedListId());

                    WriteBlockElementLevel(list.ListItems);

                    // The pop must follow the recursion. For an outer list containing an inner
                    // list, outer items are written at depth 1 (ilvl 0) and inner items at depth 2
                    // (ilvl 1), and the inner id is recorded first.
                    _ListIds.Add(_ListItemStack.Pop());
                }
        }

        /// <summary>
        /// Same dispatch as above, but plain paragraphs and nested list items receive the given
        /// Word style instead of one chosen by paragraph type. Table cells use this overload.
        /// Headings, tables and RTF blocks ignore the style.
        /// </summary>
        private void WriteBlockElementLevel(IEnumerable<BlockElement> paragraphs, string wordStyle)
        {
            foreach(var block in paragraphs)
                if(block is Paragraph)
                    WriteParagraph(block as Paragraph, wordStyle);
                else if(block is SpecTable)
                    WriteTable(block as SpecTable);
                else if(block is Heading)
                    WriteHeading(block as Heading);
                else if(block is RtfBlock)
                    WriteRTFBlock(block as RtfBlock);
                else if(block is List)
                {
                    List list = block as List;

                    _ListItemStack.Push(list.ListStyle.Equals(ListStyle.Bulleted) ? ListId.CreateBulletListId() : ListId.CreateNumberedListId());

                    WriteBlockElementLevel(list.ListItems, wordStyle);

                    _ListIds.Add(_ListItemStack.Pop());
                }
        }

        #endregion

        #region Content

        #region Paragraph

        /// <summary>
        /// Normal, Image and Hidden paragraphs take their paragraph style from WordOptions. Other
        /// paragraph types get no paragraph style. Runs always receive StyleNormal, whatever the
        /// paragraph type.
        /// </summary>
        private void WriteParagraph(Paragraph p)
        {
            _Writer.WriteStartElementWord("p");
            if(p.Type == ParagraphType.Normal)
                WriteParagraphProperties(p, WordOptions.StyleNormal.Replace(" ", ""));
            else if(p.Type == ParagraphType.Image)
                WriteParagraphProperties(p, WordOptions.StyleImageParagraph.Replace(" ", ""));
            else if(p.Type == ParagraphType.Hidden)
                WriteParagraphProperties(p, WordOptions.StyleHiddenParagraph.Replace(" ", ""));

            WriteSpecInlineElementLevel(p.Content, WordOptions.StyleNormal.Replace(" ", ""));
            _Writer.WriteEndElement();
        }

        private void WriteParagraph(Paragraph p, string wordStyle)
        {
            _Writer.WriteStartElementWord("p");
            WriteParagraphProperties(p, wordStyle);

            WriteSpecInlineElementLevel(p.Content, wordStyle);
            _Writer.WriteEndElement();
        }

        /// <summary>
        /// pPr is emitted only when there is something to put in it. Any non-null override set
        /// counts, even one without an alignment, and so does membership in a list or a non-empty
        /// Word style name.
        /// </summary>
        private void WriteParagraphProperties(Paragraph p, string wordStyle)
        {
            bool hasStyle = p.GetEffectiveStyleOverrides() != null;
            // A non-empty list stack means the paragraph lies inside at least one list, which
            // includes paragraphs in table cells nested in a list.
            bool isList = !_ListItemStack.Count.Equals(0);
            bool hasWordStyle = !string.IsNullOrEmpty(wordStyle);

            if(hasStyle || isList || hasWordStyle)
            {
                _Writer.WriteStartElementWord("pPr");
                if(hasStyle)
                    WriteBlockElementFormattingProperties(p);

                if(isList)
                    WriteListPropertyElement();

                //get Word style
                if(hasWordStyle && StyleDefinitions.ContainsKey(wordStyle))
                {
                    var s = StyleDefinitions[wordStyle];
                    if(s.Type == "paragraph")
                        WriteElementStringWithAttributes("pStyle", "val", s.Id);
                }
                _Writer.WriteEndElement();
            }
        }

        /// <summary>
        /// ilvl is zero-based depth, so a depth of 1 gives 0. numId comes from the innermost list,
        /// which is the top of the stack. The stack must not be empty here.
        /// </summary>
        private void WriteListPropertyElement()
        {
            _Writer.WriteStartElementWord("numPr");
            WriteElementStringWithAttributes("ilvl", "val", (_ListItemStack.Count - 1).ToString());
            WriteElementStringWithAttributes("numId", "val", _ListItemStack.Peek().IdNumber.ToString());
            _Writer.WriteEndElement();
        }

        /// <summary>
        /// Only ParagraphAlignment is turned into markup; all other override properties are ignored
        /// at block level.
        /// </summary>
        private void WriteBlockElementFormattingProperties(BlockElement p)
        {
            var stylePropertySet = p.GetEffectiveStyleOverrides();
            foreach(var prop in stylePropertySet.PropertyValues)
            {
                if(prop.Key == StyleProperty.ParagraphAlignment)
                    WriteParagraphJustificationProperty(prop);
            }
        }

        /// <summary>
        /// Maps the model alignment to the Word jc values. Justified becomes "both". The value must
        /// be a boxed HorizontalAlignment or the cast throws.
        /// </summary>
        private void WriteParagraphJustificationProperty(KeyValuePair<StyleProperty, object> prop)
        {
            _Writer.WriteStartElementWord("jc");
            switch((HorizontalAlignment)prop.Value)
            {
                case HorizontalAlignment.Center:
                    _Writer.WriteAttributeStringWord("val", "center");
                    break;
                case HorizontalAlignment.Justified:
                    _Writer.WriteAttributeStringWord("val", "both");
                    break;
                case HorizontalAlignment.Left:
                    _Writer.WriteAttributeStringWord("val", "left");
                    break;
                case HorizontalAlignment.Right:
                    _Writer.WriteAttributeStringWord("val", "right");
                    break;
            }
            _Writer.WriteEndElement();
        }

        #endregion

        #region Heading

        /// <summary>
        /// Heading runs are written with a null style, so they never get an rStyle from
        /// StyleDefinitions.
        /// </summary>
        private void WriteHeading(Heading h)
        {
            _Writer.WriteStartElementWord("p");
            WriteHeadingProperties(h);
            WriteSpecInlineElementLevel(h.Content, null);
            _Writer.WriteEndElement();
        }

        /// <summary>
        /// Unlike paragraphs, headings always write pPr, because they always carry keepNext and
        /// usually a heading style.
        /// </summary>
        private void WriteHeadingProperties(Heading h)
        {
            _Writer.WriteStartElementWord("pPr");

            if(h.GetEffectiveStyleOverrides() != null)
            {
                WriteBlockElementFormattingProperties(h);
            }

            // keepNext keeps the heading on the same page as the paragraph that follows it.
            WriteHeadingStyleProperty(h.HeadingLevel);
            _Writer.WriteElementStringWord("keepNext", "");
            _Writer.WriteEndElement();
        }

        /// <summary>
        /// Levels 0 to 3 map to Heading1 to Heading4, and level 4 maps to StyleHeadingBasic. Any
        /// other level writes no pStyle, so the paragraph keeps Word's default style.
        /// </summary>
        private void WriteHeadingStyleProperty(int headingLevel)
        {
            switch(headingLevel)
            {
                case 0:
                    WriteElementStringWithAttributes("pStyle", "val", WordOptions.StyleHeading1.Replace(" ", ""));
                    break;
                case 1:
                    WriteElementStringWithAttributes("pStyle", "val", WordOptions.StyleHeading2.Replace(" ", ""));
                    break;
                case 2:
                    WriteElementStringWithAttributes("pStyle", "val", WordOptions.StyleHeading3.Replace(" ", ""));
                    break;
                case 3:
                    WriteElementStringWithAttributes("pStyle", "val", WordOptions.StyleHeading4.Replace(" ", ""));
                    break;
                case 4:
                    WriteElementStringWithAttributes("pStyle", "val", WordOptions.StyleHeadingBasic.Replace(" ", ""));
                    break;
            }
        }

        #endregion

        #region RTFBlock

        /// <summary>
        /// Embeds an external RTF file as an altChunk. The file is registered as a relationship,
        /// copied next to the images under a generated name, and referenced from the body by
        /// relationship id.
        /// </summary>
        private void WriteRTFBlock(RtfBlock rb)
        {
            var rel = new Relation
            {
                ID = DocxGenerator.GenerateRelId(),
                Path = GenerateImageFileName(".rtf"),
                RelationType = RelationType.RTF
            };

            _Relations.Add(rel);
            ContentTypes.ContainsRTF = true;

            // Only the file name of the generated path is used, joined to TempDir/WorkingPath.
            // rb.Data is treated as a source file path.
            string newPath = Path.Combine(Path.Combine(TempDir, WorkingPath), Path.GetFileName(rel.Path));
            // File.Copy without overwrite throws if the target already exists. The counter in
            // GenerateImageFileName keeps names from one writer distinct.
            File.Copy(rb.Data, newPath);

            _Writer.WriteStartElementWord("altChunk");
            _Writer.WriteAttributeString("r", "id", rel.ID);
            _Writer.WriteEndElement();
        }

        #endregion

        #region Table

        /// <summary>
        /// Writes table properties, the column grid, then the rows. Row 0 is always treated as the
        /// header, so the table must have at least one row.
        /// </summary>
        private void WriteTable(SpecTable t)
        {
            _Writer.WriteStartElementWord("tbl");
            _Writer.WriteStartElementWord("tblPr");
            WriteElementStringWithAttributes("tblStyle", "val", WordOptions.StyleTable.Replace(" ", ""));
            _Writer.WriteEndElement();

            _Writer.WriteStartElementWord("tblGrid");
            // The grid width comes from the first row's cell count. ColWidths must hold at least
            // that many entries, or indexing the list throws.
            int columns = t.GetRow(0).Count;

            List<int> columnWidths = new List<int>(t.ColWidths);
            for(int i = 0; i < columns; i++)
                WriteElementStringWithAttributes("gridCol", "w", columnWidths[i].ToString());

            _Writer.WriteEndElement();

            WriteRow(t.GetRow(0), true, false);
            // Body rows alternate from row 1. With RowCount 4, rows 1 and 3 are odd and row 2 is
            // even.
            for(int i = 1; i < t.RowCount; i++)
                WriteRow(t.GetRow(i), false, i % 2 != 0);

            _Writer.WriteEndElement();
        }

        private void WriteRow(TableRow row, bool isHeader, bool isOddRow)
        {
            _Writer.WriteStartElementWord("tr");
            WriteRowProperties(isHeader, isOddRow);

            foreach(var cell in row.Cells)
                WriteTableCell(isHeader, cell);

            _Writer.WriteEndElement();
        }

        /// <summary>
        /// Each cell's content goes through the style-carrying block writer, so its paragraphs and
        /// runs use the table header or table body text style.
        /// </summary>
        private void WriteTableCell(bool isHeader, SpecTableCell cell)
        {
            _Writer.WriteStartElementWord("tc");
            WriteTableCellProperties(cell, null);
            // Header cells use StyleTableHeaderText and body cells use StyleTableNormalText, with
            // spaces removed to match the style keys.
            string cellStyle = (isHeader ? WordOptions.StyleTableHeaderText : WordOptions.StyleTableNormalText).Replace(" ", "");
            WriteBlockElementLevel(cell.Content, cellStyle);
            _Writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the row's split rule, marks the header row as repeating, and writes a cnfStyle
        /// pattern. The header gets one pattern, and odd and even body rows each get their own, so
        /// a banded table style can tell them apart.
        /// </summary>
        private void WriteRowProperties(bool isHeader, bool isOddRow)
        {
            _Writer.WriteStartElementWord("trPr");
            // An empty cantSplit turns the flag on, which keeps a row on one page. Writing val off
            // lets the row break across pages.
            if(WordOptions.AllowRowsToBreak)
                WriteElementStringWithAttributes("cantSplit", "val", "off");
            else
                _Writer.WriteElementStringWord("cantSplit", "");

            // tblHeader makes the first row repeat at the top of each page the table spans.
            if(isHeader)
            {
                _Writer.WriteElementStringWord("tblHeader", "");
                WriteElementStringWithAttributes("cnfStyle", "val", "100000000000");
            }
            else if(isOddRow)
                WriteElementStringWithAttributes("cnfStyle", "val", "000000100000");
            else
                WriteElementStringWithAttributes("cnfStyle", "val", "000000010000");

            _Writer.WriteEndElement();
        }

        /// <summary>
        /// tcPr is written only when the cell has an override set. Inside it, fill and span are
        /// written as properties are met, while border properties are gathered and written once at
        /// the end as tcBorders.
        /// </summary>
        private void WriteTableCellProperties(SpecTableCell cell, double? columnProportion)
        {
            StylePropertySet cellProperties = cell.GetEffectiveStyleOverrides();
            bool hasProperties = cellProperties != null;

            // Collects border settings across all properties, because width, colour and style
            // arrive as separate entries but must be combined into one element per side.
            TableBorderProperties borderProps = new TableBorderProperties();
            if(hasProperties)
            {
                _Writer.WriteStartElementWord("tcPr");
                // The proportion is scaled to fiftieths of a percent. For example, 0.25 becomes
                // 1250 and 1.0 becomes 5000.
                if(columnProportion != null)
                    WriteElementStringWithAttributes("tcW", "type", "pct", "w", (columnProportion * 5000)?.ToString());
                foreach(var prop in cellProperties.PropertyValues)
                    WriteTableCellProperty(prop, borderProps);
                WriteCellBorders(borderProps);
                _Writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Holds border settings while a cell's properties are read. A width of -1 means that side
        /// was never set, and the colour defaults to black.
        /// </summary>
        private class TableBorderProperties
        {
            public TableBorderStyle BorderType { get; set; }
            public int LeftBorderWidth { get; set; } = -1;

            public int RightBorderWidth { get; set; } = -1;

            public int TopBorderWidth { get; set; } = -1;

            public int BottomBorderWidth { get; set; } = -1;

            public string BorderColor { get; set; } = "000000";
        }

        /// <summary>
        /// Each property either writes markup directly (shd, gridSpan) or updates borderProps.
        /// Width values must be boxed ints, otherwise the casts throw. TableType and any unlisted
        /// property write nothing.
        /// </summary>
        private void WriteTableCellProperty(KeyValuePair<StyleProperty, object> prop, TableBorderProperties borderProps)
        {
            switch(prop.Key)
            {
                case StyleProperty.TableCellFillColor:
                    // Colours may arrive as AxColor, which is converted to six hex digits, or as
                    // any other object, whose ToString is written as given.
                    if(prop.Value is AxColor)
                    {
                        AxColor color = (AxColor)prop.Value;
                        string hexCol = ColorToHex(color);
                        WriteElementStringWithAttributes("shd", "val", "clear", "fill", hexCol);
                    }
                    else
                        WriteElementStringWithAttributes("shd", "val", "clear", "fill", prop.Value.ToString());
                    break;
                case StyleProperty.TableCellHorizontalSpan:
                    WriteElementStringWithAttributes("gridSpan", "val", prop.Value.ToString());
                    break;
                case StyleProperty.TableCellBorderColor:
                    if(prop.Value is AxColor)
                    {
                        AxColor color = (AxColor)prop.Value;
                        borderProps.BorderColor = ColorToHex(color);
                    }
                    else
                        borderProps.BorderColor = prop.Value.ToString();
                    break;
                case StyleProperty.TableCellBottomBorderWidth:
                    borderProps.BottomBorderWidth = (int)prop.Value;
                    break;
                case StyleProperty.TableCellLeftBorderWidth:
                    borderProps.LeftBorderWidth = (int)prop.Value;
                    break;
                case StyleProperty.TableCellRightBorderWidth:
                    borderProps.RightBorderWidth = (int)prop.Value;
                    break;
                case StyleProperty.TableCellTopBorderWidth:
                    borderProps.TopBorderWidth = (int)prop.Value;
                    break;
                case StyleProperty.TableBorderStyle:
                    borderProps.BorderType = (TableBorderStyle)prop.Value;
                    break;
                case StyleProperty.TableType:
                    break;
            }
        }

        /// <summary>
        /// tcBorders is always written when tcPr exists, but a side appears only if its width was
        /// set and the border type is not None.
        /// </summary>
        private void WriteCellBorders(TableBorderProperties borderProps)
        {
            _Writer.WriteStartElementWord("tcBorders");

            if(borderProps.BorderType != TableBorderStyle.None)
            {
                if(borderProps.LeftBorderWidth != -1)
                    WriteCellBorder("left", borderProps.BorderColor, borderProps.LeftBorderWidth, borderProps.BorderType);

                if(borderProps.RightBorderWidth != -1)
                    WriteCellBorder("right", borderProps.BorderColor, borderProps.RightBorderWidth, borderProps.BorderType);

                if(borderProps.TopBorderWidth != -1)
                    WriteCellBorder("top", borderProps.BorderColor, borderProps.TopBorderWidth, borderProps.BorderType);
                if(borderProps.BottomBorderWidth != -1)
                    WriteCellBorder("bottom", borderProps.BorderColor, borderProps.BottomBorderWidth, borderProps.BorderType);
            }
            _Writer.WriteEndElement();
        }

        /// <summary>
        /// The style is mapped to a Word border value, and the width goes into sz unchanged.
        /// </summary>
        private void WriteCellBorder(string border, string color, int width, TableBorderStyle borderStyle)
        {
            _Writer.WriteStartElementWord(border);
            switch(borderStyle)
            {
                case TableBorderStyle.Single:
                    _Writer.WriteAttributeStringWord("val", "single");
                    break;
                case TableBorderStyle.None:
                    _Writer.WriteAttributeStringWord("val", "");
                    break;
            }
            _Writer.WriteAttributeStringWord("space", "0");
            _Writer.WriteAttributeStringWord("color", color);
            _Writer.WriteAttributeStringWord("sz", width.ToString());
            _Writer.WriteEndElement();
        }

        /// <summary>
        /// A variant with a fixed single line and no width attribute.
        /// </summary>
        private void WriteCellBorder(string border, string color)
        {
            _Writer.WriteStartElementWord(border);
            _Writer.WriteAttributeStringWord("val", "single");
            _Writer.WriteAttributeStringWord("space", "0");
            _Writer.WriteAttributeStringWord("color", color);
            _Writer.WriteEndElement();
        }

        #endregion

        #endregion

        #region Inlines

        #region Generic SpecInlineElement Methods

        /// <summary>
        /// Inline elements are written in order, and each receives the style chosen by its block.
        /// </summary>
        private void WriteSpecInlineElementLevel(IEnumerable<InlineElement> inlineElements, string style)
        {
            foreach(InlineElement inlineElement in inlineElements)
                WriteInlineElement(style, inlineElement);
        }

        /// <summary>
        /// Runs, tabs, breaks and images are written. Any other inline type produces no output.
        /// </summary>
        private void WriteInlineElement(string style, InlineElement inlineElement)
        {
            if(inlineElement is Run)
                WriteRun(inlineElement as Run, style);
            else if(inlineElement is Tab)
                WriteTab(inlineElement as Tab);
            else if(inlineElement is LineBreak)
                WriteLineBreak();
            else if(inlineElement is PageBreak)
                WritePageBreak();
            else if(inlineElement is ColumnBreak)
                WriteColumnBreak();
            else if(inlineElement is Image)
                WriteImage(inlineElement as Image);
        }

        #endregion

        #region Breaks

        /// <summary>
        /// Each break is its own run containing a br, with type column or type page. A plain line
        /// break has no type.
        /// </summary>
        private void WriteColumnBreak()
        {
            _Writer.WriteStartElementWord("r");
            _Writer.WriteStartElementWord("br");
            _Writer.WriteAttributeStringWord("type", "column");
            _Writer.WriteEndElement();
            _Writer.WriteEndElement();
        }

        private void WritePageBreak()
        {
            _Writer.WriteStartElementWord("r");
            _Writer.WriteStartElementWord("br");
            _Writer.WriteAttributeStringWord("type", "page");
            _Writer.WriteEndElement();
            _Writer.WriteEndElement();
        }

        private void WriteLineBreak()
        {
            _Writer.WriteStartElementWord("r");
            _Writer.WriteElementStringWord("br", "");
            _Writer.WriteEndElement();
        }

        #endregion

        #region Run

        /// <summary>
        /// xml:space preserve keeps leading and trailing spaces in the text. The text itself goes
        /// through the raw writer's line-break-aware method.
        /// </summary>
        private void WriteRun(Run r, string style)
        {
            _Writer.WriteStartElementWord("r");
            WriteInlineElementProperties(r, style);

            _Writer.WriteStartElementWord("t");
            _Writer.WriteAttributeString("xml", "space", "preserve");

            _Writer.WriteTextWithLineBreaks(r.Text);
            _Writer.WriteEndElement();

            _Writer.WriteEndElement();
        }

        #endregion

        #region Tabs

        private void WriteTab(Tab t)
        {
            _Writer.WriteStartElementWord("r");
            _Writer.WriteElementStringWord("tab", "");
            _Writer.WriteEndElement();
        }

        #endregion

        #region Inline Element Properties

        /// <summary>
        /// rPr is written when the run has at least one override or the given style is a known key.
        /// A non-null but empty override set counts as having no properties.
        /// </summary>
        private void WriteInlineElementProperties(InlineElement il, string style)
        {
            StylePropertySet styleProps = il.GetEffectiveStyleOverrides();
            // This check uses Count as well as null, unlike the paragraph check, so an empty
            // override set writes no rPr.
            bool hasProperties = styleProps != null && styleProps.Count > 0;
            // An unknown style name is ignored here rather than looked up, which protects the
            // dictionary access in WriteWordStyleProperty.
            bool hasWordStyle = !string.IsNullOrEmpty(style) && StyleDefinitions.ContainsKey(style);

            if(hasProperties || hasWordStyle)
            {
                _Writer.WriteStartElementWord("rPr");

                if(hasWordStyle)
                    WriteWordStyleProperty(style);

                // Overrides are written after rStyle, so direct formatting follows the character
                // style. Boolean properties must hold boxed bools, and properties outside the
                // listed six are ignored.
                if(hasProperties)
                    foreach(var prop in styleProps.PropertyValues)
                        switch(prop.Key)
                        {
                            case StyleProperty.TextBold:
                                WriteBoldProperty((bool)prop.Value);
                                break;
                            case StyleProperty.TextItalic:
                                WriteItalicProperty((bool)prop.Value);
                                break;
                            case StyleProperty.TextUnderline:
                                WriteUnderlineProperty((bool)prop.Value);
                                break;
                            case StyleProperty.TextFontSize:
                                WriteFontSizeProperty(prop.Value.ToString());
                                break;
                            case StyleProperty.TextFontColor:
                                WriteTextColorProperty(prop.Value);
                                break;
                            case StyleProperty.TextFontFamily:
                                WriteTextFontFamily(prop.Value.ToString());
                                break;
                        }

                _Writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The same family is written for ASCII and high-ANSI text.
        /// </summary>
        private void WriteTextFontFamily(string fontFamily)
        {
            WriteElementStringWithAttributes("rFonts", "ascii", fontFamily, "hAnsi", fontFamily);
        }

        private void WriteTextColorProperty(object color)
        {
            if(color is AxColor)
            {
                WriteElementStringWithAttributes("color", "val", ColorToHex((AxColor)color));
            }
            else
            {
                WriteElementStringWithAttributes("color", "val", color.ToString());
            }
        }

        /// <summary>
        /// The value is written as given. No unit conversion happens here.
        /// </summary>
        private void WriteFontSizeProperty(string size)
        {
            WriteElementStringWithAttributes("sz", "val", size);
        }

        private void WriteUnderlineProperty(bool isUnderlined)
        {
            WriteElementStringWithAttributes("u", "val", isUnderlined ? "single" : "none");
        }

        private void WriteItalicProperty(bool isItalic)
        {
            WriteElementStringWithAttributes("i", "val", isItalic ? "on" : "off");
        }

        private void WriteBoldProperty(bool isBold)
        {
            WriteElementStringWithAttributes("b", "val", isBold ? "on" : "off");
        }

        /// <summary>
        /// Writes a fixed blue, single-underlined appearance.
        /// </summary>
        private void WriteHyperlinkProperties()
        {
            WriteElementStringWithAttributes("color", "val", "0000FF");
            WriteElementStringWithAttributes("u", "val", "single");
        }

        /// <summary>
        /// Only character styles become rStyle. A paragraph-type style of the same name adds
        /// nothing to the run.
        /// </summary>
        private void WriteWordStyleProperty(string style)
        {
            var s = StyleDefinitions[style];
            if(s.Type == "character")
                WriteElementStringWithAttributes("rStyle", "val", s.Id);
        }

        /// <summary>
        /// Short helpers that write an empty element in the Word namespace with one or two
        /// attributes.
        /// </summary>
        private void WriteElementStringWithAttributes(string name, string attr, string attrValue)
        {
            _Writer.WriteStartElementWord(name);
            _Writer.WriteAttributeStringWord(attr, attrValue);
            _Writer.WriteEndElement();
        }

        private void WriteElementStringWithAttributes(string name, string firstAttribute, string firstValue, string secondAttribute, string secondValue)
        {
            _Writer.WriteStartElementWord(name);
            _Writer.WriteAttributeStringWord(firstAttribute, firstValue);
            _Writer.WriteAttributeStringWord(secondAttribute, secondValue);
            _Writer.WriteEndElement();
        }

        #endregion

        #region Images

        /// <summary>
        /// Stores the image file and registers its relationship, works out any border, writes the
        /// drawing, then advances the id so the next image gets a new docPr id.
        /// </summary>
        private void WriteImage(Image i)
        {
            var rel = AddImageRelation(i);

            bool borderExists;
            int borderWidth;
            CheckForImageBorder(i, out borderExists, out borderWidth);
            WriteDrawing(rel, i.Width, i.Height, borderExists, borderWidth);
            // The increment comes after writing, so docPr and cNvPr of this image share the same
            // id.
            _ImageId++;
        }

        private void WriteDrawing(Relation rel, int width, int height, bool imageBorderExists, int imageBorderWidth)
        {
            _Writer.WriteStartElementWord("r");
            _Writer.WriteStartElementWord("drawing");

            WriteEmbeddedDrawing(rel, width, height, imageBorderExists, imageBorderWidth);

            _Writer.WriteEndElement();
            _Writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the inline drawing children in this order: extent, optional effectExtent, docPr,
        /// frame locks, then the graphic.
        /// </summary>
        private void WriteEmbeddedDrawing(Relation rel, int width, int height, bool imageBorderExists, int imageBorderWidth)
        {
            _Writer.WriteStartElement("wp", "inline");
            WriteImageSize(width, height);

            // A bordered image reserves its line width as extra space on all four sides.
            if(imageBorderExists)
                WriteImageEffectSize(imageBorderWidth);

            WriteImageId(rel);
            WriteNonVisibleGraphicProperties(true);
            WriteGraphic(rel, width, height, imageBorderExists, imageBorderWidth);

            _Writer.WriteEndElement();
        }

        private void WriteGraphic(Relation rel, int width, int height, bool imageBorderExists, int imageBorderWidth)
        {
            _Writer.WriteStartElement("a", "graphic");
            // The a prefix is declared here as well as on graphicFrameLocks, so each subtree
            // carries its own namespace declaration.
            _Writer.WriteAttributeString("xmlns", "a", "http://schemas.openxmlformats.org/drawingml/2006/main");

            WriteGraphicData(rel, width, height, imageBorderExists, imageBorderWidth);

            _Writer.WriteEndElement();
        }

        private void WriteGraphicData(Relation rel, int width, int height, bool imageBorderExists, int imageBorderWidth)
        {
            _Writer.WriteStartElement("a", "graphicData");
            _Writer.WriteAttributeString("uri", "http://schemas.openxmlformats.org/drawingml/2006/picture");

            WritePicture(rel, width, height, imageBorderExists, imageBorderWidth);

            _Writer.WriteEndElement();
        }

        /// <summary>
        /// The pic element holds three parts: identity (nvPicPr), image reference (blipFill) and
        /// shape layout (spPr).
        /// </summary>
        private void WritePicture(Relation rel, int width, int height, bool imageBorderExists, int imageBorderWidth)
        {
            _Writer.WriteStartElement("pic", "pic");

            _Writer.WriteAttributeString("xmlns", "pic", "http://schemas.openxmlformats.org/drawingml/2006/picture");

            WriteNonVisiblePictureProperties(rel);
            WritePictureFill(rel);
            WriteShapeProperties(width, height, imageBorderExists, imageBorderWidth);

            _Writer.WriteEndElement();
        }

        /// <summary>
        /// The border line, when present, is drawn on the picture shape itself, after the transform
        /// and geometry.
        /// </summary>
        private void WriteShapeProperties(int width, int height, bool imageBorderExists, int imageBorderWidth)
        {
            _Writer.WriteStartElement("pic", "spPr");
            WriteTransformations(width, height);
            WritePresetGeometry();

            if(imageBorderExists)
                WriteImageBorder(imageBorderWidth);

            _Writer.WriteEndElement();
        }

        private void WritePresetGeometry()
        {
            _Writer.WriteStartElement("a", "prstGeom");
            _Writer.WriteAttributeString("prst", "rect");
            _Writer.WriteEndElement();
        }

        private void WriteTransformations(int width, int height)
        {
            _Writer.WriteStartElement("a", "xfrm");
            WriteTransformationOffset();
            WriteTransformationSize(width, height);
            _Writer.WriteEndElement();
        }

        private void WriteTransformationSize(int width, int height)
        {
            _Writer.WriteStartElement("a", "ext");
            // The model size is taken as pixels at 96 dpi. A 200 by 100 image becomes 1,905,000 by
            // 952,500 EMUs.
            _Writer.WriteAttributeString("cx", PixelsToEmus(width, 96).ToString());
            _Writer.WriteAttributeString("cy", PixelsToEmus(height, 96).ToString());
            _Writer.WriteEndElement();
        }

        private void WriteTransformationOffset()
        {
            _Writer.WriteStartElement("a", "off");
            _Writer.WriteAttributeString("x", "0");
            _Writer.WriteAttributeString("y", "0");
            _Writer.WriteEndElement();
        }

        /// <summary>
        /// blip points at the image through its relationship id, and stretch/fillRect scales it to
        /// fill the shape.
        /// </summary>
        private void WritePictureFill(Relation rel)
        {
            _Writer.WriteStartElement("pic", "blipFill");

            _Writer.WriteStartElement("a", "blip");
            _Writer.WriteAttributeString("r", "embed", rel.ID);
            _Writer.WriteEndElement();

            _Writer.WriteStartElement("a", "stretch");
            _Writer.WriteStartElement("a", "fillRect");
            _Writer.WriteEndElement();
            _Writer.WriteEndElement();

            _Writer.WriteEndElement();
        }

        private void WriteNonVisiblePictureProperties(Relation rel)
        {
            _Writer.WriteStartElement("pic", "nvPicPr");
            WriteNonVisiblePictureId(rel);
            WriteCanvasNonVisualPictureProperties();
            _Writer.WriteEndElement();
        }

        /// <summary>
        /// Locks the picture's aspect ratio and arrowheads.
        /// </summary>
        private void WriteCanvasNonVisualPictureProperties()
        {
            _Writer.WriteStartElement("pic", "cNvPicPr");
            _Writer.WriteStartElement("a", "picLocks");
            _Writer.WriteAttributeString("noChangeAspect", "1");
            _Writer.WriteAttributeString("noChangeArrowheads", "1");
            _Writer.WriteEndElement();
            _Writer.WriteEndElement();
        }

        /// <summary>
        /// The picture name is the generated file name, and its id matches the docPr id written for
        /// the same image.
        /// </summary>
        private void WriteNonVisiblePictureId(Relation rel)
        {
            _Writer.WriteStartElement("pic", "cNvPr");
            _Writer.WriteAttributeString("id", _ImageId.ToString());
            _Writer.WriteAttributeString("name", rel.Path);
            _Writer.WriteEndElement();
        }

        /// <summary>
        /// Every caller passes true, so the frame's aspect ratio is always locked.
        /// </summary>
        private void WriteNonVisibleGraphicProperties(bool lockAspect)
        {
            _Writer.WriteStartElement("wp", "cNvGraphicFramePr");

            _Writer.WriteStartElement("a", "graphicFrameLocks");
            _Writer.WriteAttributeString("xmlns", "a", "http://schemas.openxmlformats.org/drawingml/2006/main");
            if(lockAspect)
                _Writer.WriteAttributeString("noChangeAspect", "1");
            _Writer.WriteEndElement();
            _Writer.WriteEndElement();
        }

        /// <summary>
        /// docPr uses the generated file name and the current image id.
        /// </summary>
        private void WriteImageId(Relation rel)
        {
            _Writer.WriteStartElement("wp", "docPr");
            _Writer.WriteAttributeString("name", rel.Path);
            _Writer.WriteAttributeString("id", _ImageId.ToString());
            _Writer.WriteEndElement();
        }

        /// <summary>
        /// The same border width is added to the bottom, top, left and right of the drawing's
        /// effect extent.
        /// </summary>
        private void WriteImageEffectSize(int imageBorderWidth)
        {
            _Writer.WriteStartElement("wp", "effectExtent");
            _Writer.WriteAttributeString("b", imageBorderWidth.ToString());
            _Writer.WriteAttributeString("t", imageBorderWidth.ToString());
            _Writer.WriteAttributeString("l", imageBorderWidth.ToString());
            _Writer.WriteAttributeString("r", imageBorderWidth.ToString());
            _Writer.WriteEndElement();
        }

        private void WriteImageSize(int width, int height)
        {
            _Writer.WriteStartElement("wp", "extent");
            _Writer.WriteAttributeString("cx", PixelsToEmus(width, 96).ToString());
            _Writer.WriteAttributeString("cy", PixelsToEmus(height, 96).ToString());
            _Writer.WriteEndElement();
        }

        /// <summary>
        /// A border exists when any ImageBorder override holds true. Its width is then fixed at
        /// 6350, and with no border the width stays -1 and goes unused. The raw StyleOverrides are
        /// read here, not the effective set used elsewhere.
        /// </summary>
        private static void CheckForImageBorder(Image i, out bool imageBorderExists, out int imageBorderWidth)
        {
            imageBorderExists = false;
            imageBorderWidth = -1;
            if(i.StyleOverrides != null)
            {
                foreach(var prop in i.StyleOverrides.PropertyValues)
                    if(prop.Key.Equals(StyleProperty.ImageBorder) && prop.Value.Equals(true))
                    {
                        imageBorderExists = true;
                        // A fixed width is used whatever other overrides say, and the same number
                        // becomes both the effect extent and the line width.
                        imageBorderWidth = 6350;
                    }
            }
        }

        /// <summary>
        /// The relationship gets its ID first, then a path set by the storing method, and is
        /// registered only after storage succeeds. A failed store therefore leaves no relationship
        /// behind.
        /// </summary>
        private Relation AddImageRelation(Image i)
        {
            var rel = new Relation {ID = DocxGenerator.GenerateRelId()};

            if(i.Source == ImageSource.File)
                StoreImageFromPath(i, rel);
            else
                StoreImageFromObject(i, rel);

            rel.RelationType = RelationType.Image;
            _Relations.Add(rel);
            return rel;
        }

        /// <summary>
        /// Non-file images must implement IImage. They are always saved as PNG under a generated
        /// name.
        /// </summary>
        private void StoreImageFromObject(Image i, Relation rel)
        {
            rel.Path = GenerateImageFileName(".png");
            var newPath = Path.Combine(Path.Combine(TempDir, WorkingPath), rel.Path);
            ((IImage)i.ImageData).SaveToFile(newPath, AxImageFormat.Png);
            ContentTypes.ContainsPng = true;
        }

        private void StoreImageFromPath(Image i, Relation rel)
        {
            // The extension check is case sensitive. Only .jpg, .jpeg and .png are accepted, so a
            // name such as photo.JPG throws.
            var extension = Path.GetExtension((string)i.ImageData);
            switch(extension)
            {
                case ".jpg":
                    ContentTypes.ContainsJpeg = true;
                    break;
                case ".jpeg":
                    ContentTypes.ContainsJpeg = true;
                    break;
                case ".png":
                    ContentTypes.ContainsPng = true;
                    break;
                default:
                    throw new Exception("invalid extension for image");
            }
            // .jpeg is renamed to .jpg, so both JPEG spellings share one stored extension.
            rel.Path = GenerateImageFileName(extension == ".jpeg" ? ".jpg" : extension);
            var newPath = Path.Combine(Path.Combine(TempDir, WorkingPath), rel.Path);
            // File.Move removes the image from its original path, so the same source file cannot
            // be embedded twice.
            File.Move((string)i.ImageData, newPath);
        }

        /// <summary>
        /// Draws a solid black line of the given width around the picture, with a miter join.
        /// </summary>
        private void WriteImageBorder(int width)
        {
            _Writer.WriteStartElement("a", "ln");
            _Writer.WriteAttributeString("w", width.ToString());
            _Writer.WriteAttributeString("cmpd", "sng");
            _Writer.WriteStartElement("a", "solidFill");
            _Writer.WriteStartElement("a", "srgbClr");
            _Writer.WriteAttributeString("val", "000000");
            _Writer.WriteEndElement();
            _Writer.WriteEndElement();

            _Writer.WriteStartElement("a", "miter");
            _Writer.WriteAttributeString("lim", "800000");
            _Writer.WriteEndElement();

            _Writer.WriteEndElement();
        }

        #endregion

        #region Hyperlinks

        /// <summary>
        /// Appends the element to the first Paragraph among the section's blocks and returns true.
        /// It returns false when the section has no paragraph.
        /// </summary>
        private static bool WriteToLastParaOfSec(Section sect, InlineElement il)
        {
            foreach(BlockElement be in sect.Blocks)
            {
                if(be is Paragraph)
                {
                    (be as Paragraph).AddInlineElement(il);
                    return true;
                }
            }
            return false;
        }

        #endregion

        #endregion

        #region Helpers

        /// <summary>
        /// Both conversions support only 72 and 96 dpi and throw for any other value.
        /// </summary>
        private static int EmuToPixels(int emus, int dpi)
        {
            // EMUs are height/width of images given internally in word documents.
            // 1 Pixel = 9525 EMUs at 96 dpi
            // 1 Pixel = 12700 EMUs at 72 dpi
            if(dpi == 72)
                return emus / 12700;
            if(dpi == 96) // default image resolution is 96 dpi
                return emus / 9525;
            throw new Exception("This dpi is not implemented.");
        }

        private static int PixelsToEmus(int pixels, int dpi)
        {
            if(dpi == 72)
                return pixels * 12700;
            // Multiplication is in int, so at 96 dpi any size above about 225,000 pixels exceeds
            // the int range.
            if(dpi == 96) // default image resolution is 96 dpi
                return pixels * 9525;
            throw new Exception("This dpi is not implemented.");
        }

        /// <summary>
        /// The counter is shared by images and RTF files. A PNG followed by an RTF gives IMG_LABEL
        /// + "0.png", then IMG_LABEL + "1.rtf".
        /// </summary>
        private string GenerateImageFileName(string extension)
        {
            return IMG_LABEL + _ExternalFileCount++ + extension;
        }

        private static string ColorToHex(AxColor color)
        {
            // X formats as Hex (with capitals)
            var red = color.R.ToString("X");
            // Each channel is padded to two uppercase digits. R 10, G 255, B 0 gives "0A", "FF"
            // and "00", joined as "0AFF00".
            if(red.Length < 2) red = "0" + red;
            var green = color.G.ToString("X");
            if(green.Length < 2) green = "0" + green;
            var blue = color.B.ToString("X");
            if(blue.Length < 2) blue = "0" + blue;

            return red + green + blue;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Disposing and closing both act on the underlying raw writer that was passed in.
            _Writer.Dispose();
        }

        public void Close()
        {
            _Writer.Close();
        }

        #endregion

        #endregion

        #region Fields

        private const string IMG_LABEL = "AXU";
        private readonly XmlRawWriter _Writer;
        private DocumentProperties _DocProps;
        /// <summary>
        /// Grows by one for each generated file name and is never reset, which keeps names unique
        /// within this writer.
        /// </summary>
        private int _ExternalFileCount;
        private readonly List<Relation> _Relations = new List<Relation>();
        /// <summary>
        /// Holds the numbering ids of the lists currently open; the depth gives the list level of
        /// the paragraphs inside.
        /// </summary>
        private readonly Stack<ListId> _ListItemStack = new Stack<ListId>();
        private readonly List<ListId> _ListIds = new List<ListId>();
        /// <summary>
        /// Starts at -1 unless the ImageId setter seeds it.
        /// </summary>
        private int _ImageId = -1;

        #endregion
    }
}
