using System;
using System.IO;
using Quaratia.DocumentModel.SpecGen;
using Quaratia.Generators.FormattedDocument;
using Quaratia.Generators.FormattedDocument.Generators.DocxGenerator;
using Quaratia.Generators.Utils;
using Quaratia.Platform.Drawing;
using SkiaSharp;

namespace SpecExample
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: SpecExample TEMPLATE.docx OUTPUT.docx");
				return 1;
			}

			FileOperations.InitTempPath();
			try
			{
				var generator = new DocxGenerator
				{
					InputDocumentPath = args[0],
					OutputDocumentPath = Path.GetFullPath(args[1]),
					Document = BuildDocument(),
					WordOptions = new WordSpecOptions()
				};
				generator.Generate();

				Console.WriteLine("Written: " + generator.OutputDocumentPath);
				Console.WriteLine("Missing styles: " + string.Join(", ", generator.MissingStyles ?? new string[0]));
				Console.WriteLine("Marker found: " + !generator.InsertionIdNotFoundInDocument);
			}
			finally
			{
				FileOperations.CleanupTempPath();
			}
			return 0;
		}

		private static Document BuildDocument()
		{
			var here = AppContext.BaseDirectory;
			var section = new Section();

			section.AddBlockElement(new Heading { HeadingLevel = 0, Content = { new Run("Login page") } });
			section.AddBlockElement(new Heading { HeadingLevel = 1, Content = { new Run("Overview") } });

			var bold = new Run("bold");
			bold.StyleOverrides.SetValue(StyleProperty.TextBold, true);
			var italic = new Run("italic");
			italic.StyleOverrides.SetValue(StyleProperty.TextItalic, true);
			section.AddBlockElement(new Paragraph
			{
				Content = { new Run("Some "), bold, new Run(" and "), italic, new Run(" text,"), new Tab(), new Run("a tab,"), new LineBreak(), new Run("and a second line.") }
			});

			var numbered = new List { ListStyle = ListStyle.Numbered };
			numbered.Add(new Paragraph { Content = { new Run("First step") } });
			numbered.Add(new Paragraph { Content = { new Run("Second step") } });
			var bullets = new List { ListStyle = ListStyle.Bulleted };
			bullets.Add(new Paragraph { Content = { new Run("A point") } });
			bullets.Add(numbered);
			bullets.Add(new Paragraph { Content = { new Run("Another point") } });
			section.AddBlockElement(bullets);

			var table = new SpecTable { ColWidths = { 1500, 4000 } };
			table.AddRow(Row("Footnote", "Description"));
			var filled = Row("1", "The user name field");
			foreach (var cell in filled.Cells)
				cell.StyleOverrides.SetValue(StyleProperty.TableCellFillColor, new AxColor(255, 242, 204));
			table.AddRow(filled);
			section.AddBlockElement(table);

			var pngCopy = Path.Combine(FileOperations.RunningInstanceTempPath, "example.png");
			File.Copy(Path.Combine(here, "example.png"), pngCopy);
			section.AddBlockElement(new Paragraph
			{
				Type = ParagraphType.Image,
				Content = { new Image { Source = ImageSource.File, ImageData = pngCopy, Width = 120, Height = 60 } }
			});

			var drawn = new SKBitmap(160, 40);
			using (var canvas = new SKCanvas(drawn))
				canvas.Clear(new SKColor(70, 130, 180));
			section.AddBlockElement(new Paragraph
			{
				Type = ParagraphType.Image,
				Content = { new Image { Source = ImageSource.Object, ImageData = new SkiaImage(drawn), Width = 160, Height = 40 } }
			});

			section.AddBlockElement(new RtfBlock { Data = Path.Combine(here, "example.rtf") });

			var document = new Document();
			document.Sections.Add(section);
			return document;
		}

		private static TableRow Row(params string[] texts)
		{
			var row = new TableRow();
			foreach (var text in texts)
			{
				var cell = new SpecTableCell();
				cell.Content.Add(new Paragraph { Content = { new Run(text) } });
				row.AddCells(new[] { cell });
			}
			return row;
		}
	}
}
