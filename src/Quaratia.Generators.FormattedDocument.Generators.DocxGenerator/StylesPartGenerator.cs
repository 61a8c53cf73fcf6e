/*
 * Rewrites a Word styles part in place. The XML at InputPath is streamed to OutputPath one node at
 * a time, and each style's type, id and name are recorded along the way. Just before the closing
 * styles tag, default definitions are appended for each configured name that found no match.
 * Matched and generated definitions end up in StyleDefinitions, and the unmatched names in
 * MissingStyles. StyleNames must be set before Generate, because both the matching and the default
 * generation read it.
 */
using Quaratia.DocumentModel.SpecGen;
using Quaratia.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace Quaratia.Generators.FormattedDocument.Generators.DocxGenerator
{
	internal class StylesPartGenerator
	{
		/// <summary>
		/// Configured style names to look for; it must be non-null before Generate is called.
		/// </summary>
		public WordSpecOptions StyleNames { get; set; }

		public string OutputPath { get; }
		public string InputPath { get; }

		/// <summary>
		/// Configured names with no match in the input, each of which got a default definition; the
		/// list is filled during Generate and is not cleared between calls.
		/// </summary>
		readonly List<string> _MissingStyleNames = new List<string>(0);
		public IEnumerable<string> MissingStyles { get { return _MissingStyleNames; } }

		/// <summary>
		/// After Generate, maps each configured name with its spaces removed (e.g. "Heading 1"
		/// becomes "Heading1") to the style matched or generated for it.
		/// </summary>
		public Dictionary<string, StyleDefinition> StyleDefinitions { get; set; } = new Dictionary<string, StyleDefinition>();


		public StylesPartGenerator(string input, string output)
		{
			InputPath = input;
			OutputPath = output;
		}

		/// <summary>
		/// The new part is fully written and its stream closed before InputPath is deleted and the
		/// output is moved onto that path, so the result ends up at InputPath.
		/// </summary>
		public void Generate()
		{
			StyleDefinitions = FindAndWriteStyles();

			File.Delete(InputPath);
			File.Move(OutputPath, InputPath);
		}

		/// <summary>
		/// A start element named style has its w:type and w:styleId read, then nodes are copied up
		/// to the w:name start element, whose w:val gives the name. The rest of the style is copied
		/// by the general path on later iterations. If no styles end tag is seen, an empty
		/// dictionary is returned.
		/// </summary>
		private Dictionary<string, StyleDefinition> FindAndWriteStyles()
		{
			using (var reader = XmlReader.Create(InputPath))
			{
				var stream = File.Create(OutputPath);
				var styles = new Dictionary<string, StyleDefinition>();
				var styleDefs = new List<StyleDefinition>();
				var writer = new XmlRawWriter(stream);
				while (reader.Read())
				{
					if (reader.IsStartElement() && reader.LocalName == "style")
					{
						var definition = new StyleDefinition()
						{
							Type = reader.GetAttribute("w:type"),
							Id = reader.GetAttribute("w:styleId"),
						};

						writer.WriteShallowNode(reader);
						// This compares the qualified name, so the name element must use the w
						// prefix; every node passed over, including w:name itself, is copied.
						while (reader.Name != "w:name")
						{
							reader.Read();
							writer.WriteShallowNode(reader);
						}
						definition.Name = reader.GetAttribute("w:val");

						styleDefs.Add(definition);
						// Skips the general copy at the loop end, because the current node
						// (w:name) has already been written.
						continue;
					}

					if (!reader.IsStartElement() && reader.LocalName == "styles")
					{
						styles = MatchStyleDefinitionsToOptions(styleDefs);

						// The defaults are written before the styles end tag so that they become
						// children of the root.
						writer.WriteRaw(GenerateUndefinedDefaultStyles(styles));
						writer.WriteShallowNode(reader);
						continue;
					}

					writer.WriteShallowNode(reader);
				}
				// Flushed before the stream is closed so that buffered output reaches the file
				// before Generate moves it.
				writer.Flush();
				stream.Close();

				reader.Close();

				return styles;
			}
		}

		/// <summary>
		/// Uses two lowercase indexes of the document's styles, one keyed with spaces kept and one
		/// with spaces removed. It tries the configured name in the first, then the name without
		/// spaces in the second, then without spaces in the first. A hit is stored under the
		/// configured name with spaces removed; names with no hit are left out. Example: with
		/// configured "Heading 1" and document name "heading1", the lookup of "heading 1" fails,
		/// the second finds "heading1", and the result is keyed "Heading1".
		/// </summary>
		private Dictionary<string, StyleDefinition> MatchStyleDefinitionsToOptions(List<StyleDefinition> styles)
		{
			var caseInsensitiveNoSpaces = styles.ToDictionary(x => new KeyValuePair<string, StyleDefinition>(x.Name.ToLower(), x), true);
			var caseInsensitiveSpaces = styles.ToDictionary(x => new KeyValuePair<string, StyleDefinition>(x.Name.ToLower().Replace(" ", ""), x), true);

			var definedStyles = new Dictionary<string, StyleDefinition>();

			foreach (var definedStyleName in DefinedStyleNames)
			{
				// Lowercased so the lookups ignore case, since the index keys were lowercased too.
				var fixedName = definedStyleName.ToLower();

				StyleDefinition definition;
				if (caseInsensitiveNoSpaces.TryGetValue(fixedName, out definition))
				{
					definedStyles[definedStyleName.Replace(" ", "")] = definition;
				}
				else if (caseInsensitiveSpaces.TryGetValue(fixedName.Replace(" ", ""), out definition))
				{
					definedStyles[definedStyleName.Replace(" ", "")] = definition;
				}
				else if (caseInsensitiveNoSpaces.TryGetValue(fixedName.Replace(" ", ""), out definition))
				{
					definedStyles[definedStyleName.Replace(" ", "")] = definition;
				}
			}

			return definedStyles;
		}

		/// <summary>
		/// Yields the eleven configured names that matching tries, in this fixed order.
		/// </summary>
		IEnumerable<string> DefinedStyleNames
		{
			get
			{
				yield return StyleNames.StyleHeading1;
				yield return StyleNames.StyleHeading2;
				yield return StyleNames.StyleHeading3;
				yield return StyleNames.StyleHeading4;
				yield return StyleNames.StyleTableHeaderText;
				yield return StyleNames.StyleTableNormalText;
				yield return StyleNames.StyleHeadingBasic;
				yield return StyleNames.StyleTable;
				yield return StyleNames.StyleNormal;
				yield return StyleNames.StyleImageParagraph;
				yield return StyleNames.StyleHiddenParagraph;
			}
		}

		/// <summary>
		/// Handles each configured name whose space-stripped key is absent. It records the name as
		/// missing and adds a definition with that name, the space-stripped name as id, and type
		/// paragraph (table for StyleTable). It also appends that style's default XML. The returned
		/// string concatenates these fragments. The dictionary passed in is changed, so the
		/// caller's result also holds the generated entries.
		/// </summary>
		private string GenerateUndefinedDefaultStyles(Dictionary<string, StyleDefinition> styles)
		{
			var stringBuilder = new StringBuilder();
			var writer = new XmlRawWriter(stringBuilder);

			StyleDefinition definition;
			if (!styles.ContainsKey(StyleNames.StyleHeading1.Replace(" ", "")))
			{
				_MissingStyleNames.Add(StyleNames.StyleHeading1);
				definition = new StyleDefinition(StyleNames.StyleHeading1, StyleNames.StyleHeading1.Replace(" ", ""), "paragraph");
				styles.Add(StyleNames.StyleHeading1.Replace(" ", ""), definition);
				GenerateDefaultHeading1Style(writer, definition.Name, definition.Id);
			}

			if (!styles.ContainsKey(StyleNames.StyleHeading2.Replace(" ", "")))
			{
				_MissingStyleNames.Add(StyleNames.StyleHeading2);
				definition = new StyleDefinition(StyleNames.StyleHeading2, StyleNames.StyleHeading2.Replace(" ", ""), "paragraph");
				styles.Add(StyleNames.StyleHeading2.Replace(" ", ""), definition);
				GenerateDefaultHeading2Style(writer, definition.Name, definition.Id);
			}

			if (!styles.ContainsKey(StyleNames.StyleHeading3.Replace(" ", "")))
			{
				_MissingStyleNames.Add(StyleNames.StyleHeading3);
				definition = new StyleDefinition(StyleNames.StyleHeading3, StyleNames.StyleHeading3.Replace(" ", ""), "paragraph");
				styles.Add(StyleNames.StyleHeading3.Replace(" ", ""), definition);
				GenerateDefaultHeading3Style(writer, definition.Name, definition.Id);
			}

			if (!styles.ContainsKey(StyleNames.StyleHeading4.Replace(" ", "")))
			{
				_MissingStyleNames.Add(StyleNames.StyleHeading4);
				definition = new StyleDefinition(StyleNames.StyleHeading4, StyleNames.StyleHeading4.Replace(" ", ""), "paragraph");
				styles.Add(StyleNames.StyleHeading4.Replace(" ", ""), definition);
				GenerateDefaultHeading4Style(writer, definition.Name, definition.Id);
			}

			if (!styles.ContainsKey(StyleNames.StyleImageParagraph.Replace(" ", "")))
			{
				_MissingStyleNames.Add(StyleNames.StyleImageParagraph);
				definition = new StyleDefinition(StyleNames.StyleImageParagraph, StyleNames.StyleImageParagraph.Replace(" ", ""), "paragraph");
				styles.Add(StyleNames.StyleImageParagraph.Replace(" ", ""), definition);
				GenerateDefaultImageParagraphStyle(writer, definition.Name, definition.Id);
			}

			if (!styles.ContainsKey(StyleNames.StyleHiddenParagraph.Replace(" ", "")))
			{
				_MissingStyleNames.Add(StyleNames.StyleHiddenParagraph);
				definition = new StyleDefinition(StyleNames.StyleHiddenParagraph, StyleNames.StyleHiddenParagraph.Replace(" ", ""), "paragraph");
				styles.Add(StyleNames.StyleHiddenParagraph.Replace(" ", ""), definition);
				GenerateDefaultHiddenParagraphStyle(writer, definition.Name, definition.Id);
			}

			if (!styles.ContainsKey(StyleNames.StyleTableHeaderText.Replace(" ", "")))
			{
				_MissingStyleNames.Add(StyleNames.StyleTableHeaderText);
				definition = new StyleDefinition(StyleNames.StyleTableHeaderText, StyleNames.StyleTableHeaderText.Replace(" ", ""), "paragraph");
				styles.Add(StyleNames.StyleTableHeaderText.Replace(" ", ""), definition);
				GenerateDefaultTableColumnHeader(writer, definition.Name, definition.Id);
			}

			if (!styles.ContainsKey(StyleNames.StyleTableNormalText.Replace(" ", "")))
			{
				_MissingStyleNames.Add(StyleNames.StyleTableNormalText);
				definition = new StyleDefinition(StyleNames.StyleTableNormalText, StyleNames.StyleTableNormalText.Replace(" ", ""), "paragraph");
				styles.Add(StyleNames.StyleTableNormalText.Replace(" ", ""), definition);
				GenerateDefaultTableCellText(writer, definition.Name, definition.Id);
			}

			if (!styles.ContainsKey(StyleNames.StyleHeadingBasic.Replace(" ", "")))
			{
				_MissingStyleNames.Add(StyleNames.StyleHeadingBasic);
				definition = new StyleDefinition(StyleNames.StyleHeadingBasic, StyleNames.StyleHeadingBasic.Replace(" ", ""), "paragraph");
				styles.Add(StyleNames.StyleHeadingBasic.Replace(" ", ""), definition);
				GenerateDefaultHeadingBasic(writer, definition.Name, definition.Id);
			}

			if (!styles.ContainsKey(StyleNames.StyleTable.Replace(" ", "")))
			{
				_MissingStyleNames.Add(StyleNames.StyleTable);
				definition = new StyleDefinition(StyleNames.StyleTable, StyleNames.StyleTable.Replace(" ", ""), "table");
				styles.Add(StyleNames.StyleTable.Replace(" ", ""), definition);
				GenerateDefaultTable(writer, definition.Name, definition.Id);
			}

			// Normal gets no generated XML and no dictionary entry; only its space-stripped name
			// is recorded as missing.
			if (!styles.ContainsKey(StyleNames.StyleNormal.Replace(" ", "")))
			{
				_MissingStyleNames.Add(StyleNames.StyleNormal.Replace(" ", ""));
			}

			writer.Flush();
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Outline level 0, based on Normal: bold, automatic colour, w:sz 28 half-points (14 pt)
		/// and 240 twentieths of a point (12 pt) after; name and id are inserted as given.
		/// </summary>
		private void GenerateDefaultHeading1Style(XmlRawWriter writer, string name, string id)
		{
			writer.WriteRaw("<w:style w:type=\"paragraph\" w:customStyle=\"1\" w:styleId=\"" + id + "\">\r\n\t\t<w:name w:val=\"" + name + "\"/>\r\n\t\t<w:basedOn w:val=\"Normal\"/>\r\n\t\t<w:rsid w:val=\"00DF0E9A\"/>\r\n\t\t<w:pPr>\r\n            <w:outlineLvl w:val=\"0\"/>\r\n\t\t\t<w:spacing w:after=\"240\"/>\r\n\t\t</w:pPr>\r\n\t\t<w:rPr>\r\n\t\t\t<w:b/>\r\n\t\t\t<w:color w:val=\"auto\"/>\r\n\t\t\t<w:sz w:val=\"28\"/>\r\n\t\t</w:rPr>\r\n\t</w:style>");
		}

		/// <summary>
		/// Outline level 1, bold, 26 half-points (13 pt), with no extra spacing.
		/// </summary>
		private void GenerateDefaultHeading2Style(XmlRawWriter writer, string name, string id)
		{
			writer.WriteRaw("<w:style w:type=\"paragraph\" w:customStyle=\"1\" w:styleId=\"" + id + "\">\r\n\t\t<w:name w:val=\"" + name + "\"/>\r\n\t\t<w:basedOn w:val=\"Normal\"/>\r\n\t\t<w:rsid w:val=\"00DF0E9A\"/>\r\n\t\t<w:pPr>\r\n            <w:outlineLvl w:val=\"1\" />\r\n\t\t</w:pPr>\r\n\t\t<w:rPr>\r\n\t\t\t<w:b/>\r\n\t\t\t<w:color w:val=\"auto\"/>\r\n\t\t\t<w:sz w:val=\"26\"/>\r\n\t\t</w:rPr>\r\n\t</w:style>");
		}

		/// <summary>
		/// Outline level 2, bold, 12 pt before; size is set only through w:szCs, which applies to
		/// complex-script text.
		/// </summary>
		private void GenerateDefaultHeading3Style(XmlRawWriter writer, string name, string id)
		{
			writer.WriteRaw("<w:style w:type=\"paragraph\" w:customStyle=\"1\" w:styleId=\"" + id + "\">\r\n\t\t<w:name w:val=\"" + name + "\"/>\r\n\t\t<w:basedOn w:val=\"Normal\"/>\r\n\t\t<w:rsid w:val=\"00DF0E9A\"/>\r\n\t\t<w:pPr>\r\n\t\t\t<w:outlineLvl w:val=\"2\" />\r\n\t\t\t<w:spacing w:before=\"240\"/>\r\n\t\t</w:pPr>\r\n\t\t<w:rPr>\r\n\t\t\t<w:b/>\r\n\t\t\t<w:color w:val=\"auto\"/>\r\n\t\t\t<w:szCs w:val=\"20\"/>\r\n\t\t</w:rPr>\r\n\t</w:style>");
		}

		/// <summary>
		/// Outline level 3, bold italic, 20 half-points (10 pt), 12 pt before.
		/// </summary>
		private void GenerateDefaultHeading4Style(XmlRawWriter writer, string name, string id)
		{
			writer.WriteRaw("<w:style w:type=\"paragraph\" w:customStyle=\"1\" w:styleId=\"" + id + "\">\r\n\t\t<w:name w:val=\"" + name + "\"/>\r\n\t\t<w:basedOn w:val=\"Normal\"/>\r\n\t\t<w:rsid w:val=\"00DF0E9A\"/>\r\n\t\t<w:pPr>\r\n            <w:outlineLvl w:val=\"3\" />\r\n\t\t\t<w:spacing w:before=\"240\"/>\r\n\t\t</w:pPr>\r\n\t\t<w:rPr>\r\n\t\t\t<w:b/>\r\n\t\t\t<w:i/>\r\n\t\t\t<w:color w:val=\"auto\"/>\r\n\t\t\t<w:sz w:val=\"20\"/>\r\n\t\t</w:rPr>\r\n\t</w:style>");
		}

		/// <summary>
		/// Centres the paragraph; nothing else differs from Normal.
		/// </summary>
		private void GenerateDefaultImageParagraphStyle(XmlRawWriter writer, string name, string id)
		{
			writer.WriteRaw("<w:style w:type=\"paragraph\" w:customStyle=\"1\" w:styleId=\"" + id + "\">\r\n\t\t<w:name w:val=\"" + name + "\"/>\r\n\t\t<w:basedOn w:val=\"Normal\"/>\r\n\t\t<w:rsid w:val=\"00DF0E9A\"/>\r\n\t\t<w:pPr>\r\n            <w:jc w:val=\"center\" />\r\n\t\t</w:pPr>\r\n\t</w:style>");
		}

		/// <summary>
		/// Zero spacing and 1 pt text (2 half-points), so the paragraph takes almost no height.
		/// </summary>
		private void GenerateDefaultHiddenParagraphStyle(XmlRawWriter writer, string name, string id)
		{
			writer.WriteRaw("<w:style w:type=\"paragraph\" w:customStyle=\"1\" w:styleId=\"" + id + "\">\r\n\t\t<w:name w:val=\"" + name + "\"/>\r\n\t\t<w:basedOn w:val=\"Normal\"/>\r\n\t\t<w:rsid w:val=\"00DF0E9A\"/>\r\n\t\t<w:pPr>\r\n\t\t\t<w:spacing w:before=\"0\" w:after=\"0\"/>\r\n\t\t</w:pPr>\r\n\t\t<w:rPr>\r\n\t\t\t<w:sz w:val=\"2\"/>\r\n\t\t</w:rPr>\r\n\t</w:style>");
		}

		/// <summary>
		/// Bold 8 pt text (16 half-points) with 60 twips (3 pt) before and after.
		/// </summary>
		private void GenerateDefaultTableColumnHeader(XmlRawWriter writer, string name, string id)
		{
			writer.WriteRaw("<w:style w:type=\"paragraph\" w:customStyle=\"1\" w:styleId=\"" + id + "\">\r\n\t\t<w:name w:val=\"" + name + "\"/>\r\n\t\t<w:basedOn w:val=\"Normal\"/>\r\n\t\t<w:rsid w:val=\"004D04E9\"/>\r\n\t\t<w:pPr>\r\n\t\t\t<w:spacing w:before=\"60\" w:after=\"60\"/>\r\n\t\t</w:pPr>\r\n\t\t<w:rPr>\r\n\t\t\t<w:b/>\r\n\t\t\t<w:sz w:val=\"16\"/>\r\n\t\t</w:rPr>\r\n\t</w:style>");
		}

		/// <summary>
		/// Same spacing and size as the column header style, but not bold.
		/// </summary>
		private void GenerateDefaultTableCellText(XmlRawWriter writer, string name, string id)
		{
			writer.WriteRaw("<w:style w:type=\"paragraph\" w:customStyle=\"1\" w:styleId=\"" + id + "\">\r\n\t\t<w:name w:val=\"" + name + "\"/>\r\n\t\t<w:basedOn w:val=\"Normal\"/>\r\n\t\t<w:rsid w:val=\"00FB48F5\"/>\r\n\t\t<w:pPr>\r\n\t\t\t<w:spacing w:before=\"60\" w:after=\"60\"/>\r\n\t\t</w:pPr>\r\n\t\t<w:rPr>\r\n\t\t\t<w:sz w:val=\"16\"/>\r\n\t\t</w:rPr>\r\n\t</w:style>");
		}

		/// <summary>
		/// Bold, single-underlined text with 12 pt before.
		/// </summary>
		private void GenerateDefaultHeadingBasic(XmlRawWriter writer, string name, string id)
		{
			writer.WriteRaw("<w:style w:type=\"paragraph\" w:customStyle=\"1\" w:styleId=\"" + id + "\">\r\n\t\t<w:name w:val=\"" + name + "\"/>\r\n\t\t<w:basedOn w:val=\"Normal\"/>\r\n\t\t<w:rsid w:val=\"00953C09\"/>\r\n\t\t<w:pPr>\r\n\t\t\t<w:spacing w:before=\"240\"/>\r\n\t\t</w:pPr>\r\n\t\t<w:rPr>\r\n\t\t\t<w:b/>\r\n\t\t\t<w:u w:val=\"single\"/>\r\n\t\t</w:rPr>\r\n\t</w:style>");
		}

		/// <summary>
		/// Table style based on TableNormal: 8 pt Arial, half-point single borders on all edges and
		/// inside lines (w:sz 4 in eighths of a point), and 72-twip left and right cell margins.
		/// Cells are white, the first row is bold and shaded D9D9D9, and every second row (band
		/// size 1) is shaded F2F2F2.
		/// </summary>
		private void GenerateDefaultTable(XmlRawWriter writer, string name, string id)
		{
			writer.WriteRaw("<w:style w:type=\"table\" w:customStyle=\"1\" w:styleId=\"" + id + "\">\r\n\t\t<w:name w:val=\"" + name + "\" />\r\n\t\t<w:basedOn w:val=\"TableNormal\" />\r\n\t\t<w:uiPriority w:val=\"99\" />\r\n\t\t<w:rsid w:val=\"00E11AC0\" />\r\n\t\t<w:rPr>\r\n\t\t\t<w:rFonts w:ascii=\"Arial\" w:hAnsi=\"Arial\" />\r\n\t\t\t<w:sz w:val=\"16\" />\r\n\t\t</w:rPr>\r\n\t\t<w:tblPr>\r\n\t\t\t<w:tblStyleRowBandSize w:val=\"1\" />\r\n\t\t\t<w:tblInd w:w=\"0\" w:type=\"dxa\" />\r\n\t\t\t<w:tblBorders>\r\n\t\t\t\t<w:top w:val=\"single\" w:sz=\"4\" w:space=\"0\" w:color=\"auto\" />\r\n\t\t\t\t<w:left w:val=\"single\" w:sz=\"4\" w:space=\"0\" w:color=\"auto\" />\r\n\t\t\t\t<w:bottom w:val=\"single\" w:sz=\"4\" w:space=\"0\" w:color=\"auto\" />\r\n\t\t\t\t<w:right w:val=\"single\" w:sz=\"4\" w:space=\"0\" w:color=\"auto\" />\r\n\t\t\t\t<w:insideH w:val=\"single\" w:sz=\"4\" w:space=\"0\" w:color=\"auto\" />\r\n\t\t\t\t<w:insideV w:val=\"single\" w:sz=\"4\" w:space=\"0\" w:color=\"auto\" />\r\n\t\t\t</w:tblBorders>\r\n\t\t\t<w:tblCellMar>\r\n\t\t\t\t<w:top w:w=\"0\" w:type=\"dxa\" />\r\n\t\t\t\t<w:left w:w=\"72\" w:type=\"dxa\" />\r\n\t\t\t\t<w:bottom w:w=\"0\" w:type=\"dxa\" />\r\n\t\t\t\t<w:right w:w=\"72\" w:type=\"dxa\" />\r\n\t\t\t</w:tblCellMar>\r\n\t\t</w:tblPr>\r\n\t\t<w:tcPr>\r\n\t\t\t<w:shd w:val=\"clear\" w:color=\"auto\" w:fill=\"FFFFFF\" w:themeFill=\"background1\" />\r\n\t\t</w:tcPr>\r\n\t\t<w:tblStylePr w:type=\"firstRow\">\r\n\t\t\t<w:rPr>\r\n\t\t\t\t<w:b />\r\n\t\t\t</w:rPr>\r\n\t\t\t<w:tblPr />\r\n\t\t\t<w:tcPr>\r\n\t\t\t\t<w:shd w:val=\"clear\" w:color=\"auto\" w:fill=\"D9D9D9\" w:themeFill=\"background1\" w:themeFillShade=\"D9\" />\r\n\t\t\t</w:tcPr>\r\n\t\t</w:tblStylePr>\r\n\t\t<w:tblStylePr w:type=\"band2Horz\">\r\n\t\t\t<w:tblPr />\r\n\t\t\t<w:tcPr>\r\n\t\t\t\t<w:shd w:val=\"clear\" w:color=\"auto\" w:fill=\"F2F2F2\" w:themeFill=\"background1\" w:themeFillShade=\"F2\" />\r\n\t\t\t</w:tcPr>\r\n\t\t</w:tblStylePr>\r\n\t</w:style>");
		}
	}
}
