/*
 * Checks the Word generator by building minimal .docx templates as zip archives, merging small
 * formatted documents into them, and reading the output parts back as text or through XPath.
 * MakeTemplate writes the package parts, Generate runs a generator into a fresh output file and
 * returns it so tests can read its flags and page settings, and Part and Select inspect the
 * result. Between them the tests cover the insertion marker, style matching, numbering, content
 * types, images, RTF chunks and section settings. The assembly-wide attribute runs all tests one
 * at a time; these classes change process-wide state such as the temporary path, PATH and
 * Console.Error.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Quaratia.DocumentModel.SpecGen;
using Quaratia.Generators.FormattedDocument;
using Quaratia.Generators.FormattedDocument.Generators.DocxGenerator;
using Quaratia.Generators.Utils;
using Quaratia.Platform.Drawing;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quaratia.Generators.Tests
{
	using Document = Quaratia.Generators.FormattedDocument.Document;

	public class DocxGeneratorTests : IDisposable
	{
		/// <summary>
		/// Declares the w and r prefixes, spliced into each root element that MakeTemplate writes.
		/// </summary>
		private const string W = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";
		/// <summary>
		/// Three paragraphs whose middle one holds only the marker text; Before and After let the
		/// tests check that generated content lands exactly where the marker was.
		/// </summary>
		private const string MARKER_BODY = "<w:p><w:r><w:t>Before</w:t></w:r></w:p><w:p><w:r><w:t>[[QUARATIA CONTENT]]</w:t></w:r></w:p><w:p><w:r><w:t>After</w:t></w:r></w:p>";
		/// <summary>
		/// Body-level section properties: landscape, 16838 wide and 11906 high, with distinct
		/// margins so the page-setup test can tell which values were read.
		/// </summary>
		private const string SECTION = "<w:sectPr><w:pgSz w:w=\"16838\" w:h=\"11906\" w:orient=\"landscape\"/><w:pgMar w:top=\"1000\" w:right=\"1100\" w:bottom=\"1200\" w:left=\"1300\" w:header=\"700\" w:footer=\"600\" w:gutter=\"0\"/></w:sectPr>";
		/// <summary>
		/// A styles part holding only Normal, so every Quaratia style the generator needs starts
		/// out missing.
		/// </summary>
		private const string NORMAL_ONLY = "<w:style w:type=\"paragraph\" w:styleId=\"Normal\"><w:name w:val=\"Normal\"/></w:style>";

		private readonly string _Dir;

		public DocxGeneratorTests()
		{
			// Each test gets its own folder under the app temporary path, removed together with it
			// in Dispose.
			FileOperations.InitTempPath();
			_Dir = Path.Combine(FileOperations.AppTempPath, "tests-" + Guid.NewGuid());
			Directory.CreateDirectory(_Dir);
		}

		public void Dispose()
		{
			FileOperations.CleanupTempPath();
			Directory.Delete(_Dir, true);
		}

		/// <summary>
		/// The package is minimal: the document's relationship part is empty and the optional
		/// styles and numbering parts get no relationship or content-type entry, so the generator
		/// reaches them by part name; null styles leaves the styles part out and defaults is
		/// spliced into the Types element.
		/// </summary>
		private string MakeTemplate(string body, string styles = NORMAL_ONLY, string numbering = null, string defaults = "")
		{
			var path = Path.Combine(_Dir, Guid.NewGuid() + ".docx");
			using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
			{
				Add(zip, "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"xml\" ContentType=\"application/xml\"/>" + defaults + "</Types>");
				Add(zip, "_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
				Add(zip, "word/_rels/document.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"></Relationships>");
				Add(zip, "word/document.xml", "<w:document " + W + "><w:body>" + body + "</w:body></w:document>");
				if (styles != null)
					Add(zip, "word/styles.xml", "<w:styles " + W + ">" + styles + "</w:styles>");
				if (numbering != null)
					Add(zip, "word/numbering.xml", "<w:numbering " + W + ">" + numbering + "</w:numbering>");
			}
			return path;
		}

		private static void Add(ZipArchive zip, string name, string content)
		{
			using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
				writer.Write(content);
		}

		/// <summary>
		/// Reads one package part as text; the name is its path inside the zip.
		/// </summary>
		private static string Part(string docx, string name)
		{
			using (var zip = ZipFile.OpenRead(docx))
			using (var reader = new StreamReader(zip.GetEntry(name).Open()))
				return reader.ReadToEnd();
		}

		/// <summary>
		/// Every call writes to a fresh output file, so one test can generate several outputs;
		/// options default to a new WordSpecOptions.
		/// </summary>
		private DocxGenerator Generate(string template, Document document, WordSpecOptions options = null)
		{
			var generator = new DocxGenerator
			{
				InputDocumentPath = template,
				OutputDocumentPath = Path.Combine(_Dir, Guid.NewGuid() + ".docx"),
				Document = document,
				WordOptions = options ?? new WordSpecOptions()
			};
			generator.Generate();
			return generator;
		}

		/// <summary>
		/// Called with no blocks it yields one empty section, for tests where only template
		/// handling matters.
		/// </summary>
		private static Document OneSection(params BlockElement[] blocks)
		{
			var section = new Section();
			section.AddFrom(blocks);
			var document = new Document();
			document.Sections.Add(section);
			return document;
		}

		/// <summary>
		/// Each call builds a separate one-item list, so two calls give two lists and two numbering
		/// instances.
		/// </summary>
		private static List NumberedList(string item, ListStyle style = ListStyle.Numbered)
		{
			var list = new List { ListStyle = style };
			list.Add(new Paragraph { Content = { new Run(item) } });
			return list;
		}

		/// <summary>
		/// Binds the w prefix to the WordprocessingML namespace so XPath queries can use it.
		/// </summary>
		private static XmlNodeList Select(string xml, string path)
		{
			var document = new XmlDocument();
			document.LoadXml(xml);
			var namespaces = new XmlNamespaceManager(document.NameTable);
			namespaces.AddNamespace("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
			return document.SelectNodes(path, namespaces);
		}

		[Fact]
		public void MergesSpecificationIntoTemplateAtMarker()
		{
			// The ampersand and angle brackets must come out as character references.
			var bold = new Run("Bold & <b>");
			bold.StyleOverrides.SetValue(StyleProperty.TextBold, true);
			var cell = new SpecTableCell();
			cell.Content.Add(new Paragraph { Content = { new Run("Cell") } });
			var row = new TableRow();
			row.AddCells(new[] { cell });
			var table = new SpecTable { ColWidths = { 2000 } };
			table.AddRow(row);
			var pixels = new SKBitmap(4, 3);
			var rtf = Path.Combine(_Dir, "note.rtf");
			File.WriteAllText(rtf, "{\\rtf1 Note\\par}");
			// Heading level 0 maps to the first heading style, QuaratiaHeading1, as the regex
			// below expects.
			var document = OneSection(
				new Heading { HeadingLevel = 0, Content = { new Run("Home") } },
				new Paragraph { Content = { bold, new Tab(), new Run("line1\r\nline2"), new ColumnBreak() } },
				table,
				new Paragraph { Type = ParagraphType.Image, Content = { new Image { Source = ImageSource.Object, ImageData = new SkiaImage(pixels), Width = 4, Height = 3 } } },
				new RtfBlock { Data = rtf },
				new RtfBlock { Data = rtf });

			var generator = Generate(MakeTemplate(MARKER_BODY + SECTION), document);

			var output = generator.OutputDocumentPath;
			var body = Part(output, "word/document.xml");
			// The marker was found and its text removed.
			Assert.False(generator.InsertionIdNotFoundInDocument);
			Assert.DoesNotContain("[[QUARATIA CONTENT]]", body);
			// Newlines are stripped because the regex dot skips them; the pattern checks the order
			// from Before to After, with a CRLF in a run becoming a w:br between two w:t elements
			// and a ColumnBreak a run of its own.
			Assert.Matches("Before.*<w:pStyle w:val=\"QuaratiaHeading1\">.*Home.*<w:b w:val=\"on\">.*Bold &#38; &#60;b&#62;.*<w:tab></w:tab>.*line1</w:t><w:br/><w:t xml:space=\"preserve\">line2.*<w:r><w:br w:type=\"column\"></w:br></w:r>.*<w:tbl>.*Cell.*<w:drawing>.*<w:altChunk.*After", body.Replace("\n", ""));
			// The heading style was missing from the template, so it is reported by display name
			// and added to styles.xml under an id without spaces.
			Assert.Contains("Quaratia Heading 1", generator.MissingStyles);
			Assert.Contains("w:styleId=\"QuaratiaHeading1\"", Part(output, "word/styles.xml"));
			var relations = Part(output, "word/_rels/document.xml.rels");
			// The image part's name comes from its relationship; decoding it gives back the
			// 4-pixel width of the source bitmap.
			var image = Regex.Match(relations, "relationships/image\" Target=\"([^\"]+)\"").Groups[1].Value;
			using (var zip = ZipFile.OpenRead(output))
			using (var png = SKBitmap.Decode(zip.GetEntry("word/" + image).Open()))
				Assert.Equal(4, png.Width);
			// Two RTF blocks naming the same file still get two distinct chunk parts, each holding
			// the file's text unchanged, and the rtf extension gets a content type.
			var chunks = Regex.Matches(relations, "relationships/aFChunk\" Target=\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToList();
			Assert.Equal(2, chunks.Distinct().Count());
			Assert.All(chunks, chunk => Assert.Equal("{\\rtf1 Note\\par}", Part(output, "word/" + chunk)));
			Assert.Contains("Extension=\"rtf\"", Part(output, "[Content_Types].xml"));
		}

		[Fact]
		public void FindsTheMarkerOrTellsItIsMissing()
		{
			var picture = new Image { Source = ImageSource.Object, ImageData = new SkiaImage(new SKBitmap(1, 1)), Width = 1, Height = 1 };
			// The older marker text is accepted as well.
			var legacy = Generate(MakeTemplate("<w:p><w:r><w:t>[[INSERT QUARATIA SPEC]]</w:t></w:r></w:p>" + SECTION), OneSection(new Paragraph { Content = { new Run("Spec"), picture } }));
			Assert.False(legacy.InsertionIdNotFoundInDocument);
			Assert.Contains("Spec", Part(legacy.OutputDocumentPath, "word/document.xml"));

			var missing = Generate(MakeTemplate("<w:p><w:r><w:t>No marker</w:t></w:r></w:p>" + SECTION), OneSection(new Paragraph { Content = { new Run("Spec") } }));
			// Without any marker the flag is set and nothing is inserted.
			Assert.True(missing.InsertionIdNotFoundInDocument);
			Assert.DoesNotContain("Spec", Part(missing.OutputDocumentPath, "word/document.xml"));
			using (var zip = ZipFile.OpenRead(missing.OutputDocumentPath))
				Assert.DoesNotContain(zip.Entries, entry => entry.Name.EndsWith(".png"));
		}

		[Fact]
		public void CopiesNodesOneByOne()
		{
			// WriteStartElementWord writes a w-prefixed name without declaring the namespace, and
			// WriteShallowNode copies just the node the reader is on, here an empty element.
			var raw = new StringBuilder();
			using (var reader = XmlReader.Create(new StringReader("<b/>")))
			using (var writer = new XmlRawWriter(raw))
			{
				reader.Read();
				writer.WriteStartElementWord("p");
				writer.WriteShallowNode(reader);
				writer.WriteEndElement();
				writer.Flush();
			}
			Assert.Equal("<w:p><b /></w:p>", raw.ToString());

			var copy = new StringBuilder();
			using (var reader = XmlReader.Create(new StringReader("<a><b/></a>")))
			using (var writer = XmlWriter.Create(copy, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				// Calling WriteShallowNode for every node the reader visits rebuilds the whole
				// tree, start, child and end tags alike.
				while (reader.Read())
					XmlShallowWriter.WriteShallowNode(reader, writer);
			}
			Assert.Equal("<a><b /></a>", copy.ToString());
		}

		[Fact]
		public void TemplateWithoutStylesFails()
		{
			// A template without a styles part stops generation with a plain Exception carrying
			// this message.
			var error = Assert.Throws<Exception>(() => Generate(MakeTemplate(MARKER_BODY, styles: null), OneSection()));
			Assert.Equal("No styles present in this document!", error.Message);
		}

		[Fact]
		public void MatchesTemplateStylesIgnoringCaseAndSpaces()
		{
			// Template styles match by name with case and spaces ignored: "quaratia heading 1" and
			// "QuaratiaHeading2" count as Quaratia Heading 1 and 2.
			var styles = NORMAL_ONLY +
				"<w:style w:type=\"paragraph\" w:styleId=\"MyH1\"><w:name w:val=\"quaratia heading 1\"/></w:style>" +
				"<w:style w:type=\"paragraph\" w:styleId=\"MyH2\"><w:name w:val=\"QuaratiaHeading2\"/></w:style>";

			var generator = Generate(MakeTemplate(MARKER_BODY + SECTION, styles), OneSection());

			Assert.DoesNotContain("Quaratia Heading 1", generator.MissingStyles);
			Assert.DoesNotContain("Quaratia Heading 2", generator.MissingStyles);
			Assert.Contains("Quaratia Heading 3", generator.MissingStyles);
			Assert.DoesNotContain("Normal", generator.MissingStyles);
			// No output style has other than one w:name, so matching or adding styles creates no
			// duplicate names.
			Assert.Empty(Select(Part(generator.OutputDocumentPath, "word/styles.xml"), "//w:style[count(w:name) != 1]"));
		}

		[Fact]
		public void KeepsTemplateNumberingAndNumbersNewListsAfterIt()
		{
			// The template already holds numbering instance 7, so new lists must continue after
			// it.
			var numbering = "<w:abstractNum w:abstractNumId=\"0\"/><w:num w:numId=\"7\"><w:abstractNumId w:val=\"0\"/></w:num>";

			var generator = Generate(MakeTemplate(MARKER_BODY + SECTION, numbering: numbering), OneSection(NumberedList("One"), NumberedList("Two")));

			var body = Part(generator.OutputDocumentPath, "word/document.xml");
			// Each list gets its own instance following the template's 7: 8 and 9.
			Assert.Contains("<w:numId w:val=\"8\">", body);
			Assert.Contains("<w:numId w:val=\"9\">", body);
			var parts = Part(generator.OutputDocumentPath, "word/numbering.xml");
			// The template's own instance is kept beside the new ones.
			Assert.Contains("w:numId=\"7\"", parts);
			Assert.Contains("w:numId=\"8\"", parts);
			Assert.Contains("w:numId=\"9\"", parts);
			// The numbering part already existed, so no content-type override is added for it.
			Assert.DoesNotContain("numbering.xml", Part(generator.OutputDocumentPath, "[Content_Types].xml"));
		}

		[Fact]
		public void WritesNumberingPartWhenTemplateHasNone()
		{
			var generator = Generate(MakeTemplate(MARKER_BODY + SECTION), OneSection(NumberedList("One"), NumberedList("Dot", ListStyle.Bulleted)));

			// With no numbering part in the template, instance numbers start at 1.
			Assert.Contains("<w:numId w:val=\"1\">", Part(generator.OutputDocumentPath, "word/document.xml"));
			var numbering = Part(generator.OutputDocumentPath, "word/numbering.xml");
			// Level overrides carry the format: decimal for the numbered list, bullet for the
			// bulleted one.
			Assert.Equal("decimal", Select(numbering, "//w:num[@w:numId='1']/w:lvlOverride[1]/w:lvl/w:numFmt/@w:val")[0].Value);
			Assert.Equal("bullet", Select(numbering, "//w:num[@w:numId='2']/w:lvlOverride[1]/w:lvl/w:numFmt/@w:val")[0].Value);
			// The two instances point to two different abstract definitions, both present in the
			// part.
			Assert.Equal(2, Select(numbering, "//w:num/w:abstractNumId[@w:val = //w:abstractNum/@w:abstractNumId]/@w:val").Cast<XmlNode>().Select(id => id.Value).Distinct().Count());
			// Start overrides sit inside level overrides, 18 across the two instances, and none
			// inside a w:lvl.
			Assert.Equal(18, Select(numbering, "//w:lvlOverride/w:startOverride").Count);
			Assert.Empty(Select(numbering, "//w:lvl/w:startOverride"));
			// The created part needs both a content-type override and a relationship from the
			// document.
			Assert.Contains("/word/numbering.xml", Part(generator.OutputDocumentPath, "[Content_Types].xml"));
			Assert.Contains("Target=\"numbering.xml\"", Part(generator.OutputDocumentPath, "word/_rels/document.xml.rels"));
		}

		[Fact]
		public void DoesNotRepeatContentTypesTheTemplateHas()
		{
			var png = Path.Combine(_Dir, "picture.png");
			using (var bitmap = new SKBitmap(2, 2))
				new SkiaImage(bitmap).SaveToFile(png, AxImageFormat.Png);
			// The jpeg picture is written under a .jpeg name.
			var jpg = Path.Combine(_Dir, "photo.jpeg");
			using (var bitmap = new SKBitmap(2, 2))
				File.WriteAllBytes(jpg, bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
			var image = new Paragraph { Content = { new Image { Source = ImageSource.File, ImageData = png, Width = 2, Height = 2 }, new Image { Source = ImageSource.File, ImageData = jpg, Width = 2, Height = 2 } } };

			// The template already declares png as a default content type.
			var generator = Generate(MakeTemplate(MARKER_BODY + SECTION, defaults: "<Default Extension=\"png\" ContentType=\"image/png\"/>"), OneSection(image));

			var types = Part(generator.OutputDocumentPath, "[Content_Types].xml");
			// png stays declared once, and the .jpeg picture is stored as .jpg with an image/jpeg
			// default added.
			Assert.Single(Regex.Matches(types, "Extension=\"png\""));
			Assert.Contains("Extension=\"jpg\" ContentType=\"image/jpeg\"", types);
			var relations = Part(generator.OutputDocumentPath, "word/_rels/document.xml.rels");
			// Relationship targets end in .jpg and .png; sorting makes the check independent of
			// part order.
			Assert.Equal(new[] { ".jpg", ".png" }, Regex.Matches(relations, "relationships/image\" Target=\"[^\"]+(\\.\\w+)\"").Select(m => m.Groups[1].Value).OrderBy(e => e));
		}

		[Fact]
		public void ReadsPageSetupFromTheSectionAfterTheMarker()
		{
			// A section break inside a paragraph before the marker, portrait with every margin 1;
			// its values must not be the ones read.
			var earlier = "<w:p><w:pPr><w:sectPr><w:pgSz w:w=\"11906\" w:h=\"16838\"/><w:pgMar w:top=\"1\" w:right=\"1\" w:bottom=\"1\" w:left=\"1\" w:header=\"1\" w:footer=\"1\" w:gutter=\"1\"/></w:sectPr></w:pPr></w:p>";

			// The final section gains a footer reference and a nextPage type.
			var footer = "<w:footerReference w:type=\"default\" r:id=\"rId9\"/><w:type w:val=\"nextPage\"/>";
			var columns = OneSection(new Paragraph());
			// Three columns of given widths, to check that w:cols carries one w:col per width.
			columns.Sections[0].NumCols = 3;
			columns.Sections[0].ColWidths = new System.Collections.Generic.List<int> { 1000, 2000, 3000 };

			var generator = Generate(MakeTemplate(earlier + MARKER_BODY + "<w:p/>" + SECTION.Replace("<w:sectPr>", "<w:sectPr>" + footer)), columns);

			// Page setup comes from the body-level section after the marker: landscape, 16838 by
			// 11906, top margin 1000, left 1300.
			Assert.True(generator.DocProps.Landscape);
			Assert.Equal(16838, generator.DocProps.Width);
			Assert.Equal(11906, generator.DocProps.Height);
			Assert.Equal(1000, generator.DocProps.TopMargin);
			Assert.Equal(1300, generator.DocProps.LeftMargin);
			var body = Part(generator.OutputDocumentPath, "word/document.xml");
			Assert.Contains("<w:pgSz w:orient=\"landscape\" w:w=\"16838\" w:h=\"11906\">", body);
			Assert.Equal(3, Select(body, "//w:cols[@w:num='3']/w:col").Count);
			var types = Select(body, "//w:type");
			// Three w:type elements are in the output, each continuous, so none keeps the
			// template's nextPage.
			Assert.Equal(3, types.Count);
			Assert.All(types.Cast<XmlNode>(), type => Assert.Equal("continuous", type.Attributes["w:val"].Value));
			// Where a footer reference is present the type follows it directly, matching the
			// element order that section properties require.
			Assert.Equal(2, Select(body, "//w:sectPr[w:footerReference]/w:footerReference/following-sibling::*[1][self::w:type]").Count);
		}
	}
}
