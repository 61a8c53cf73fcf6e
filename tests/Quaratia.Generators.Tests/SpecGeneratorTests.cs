/*
 * Runs the specification generator on a small prototype built in the constructor, then reads the
 * resulting formatted document back through helpers that collect headings, table rows and images.
 * The prototype holds a Header master with an annotated Logo, an Unused master, a custom-widget
 * Slider, and two pages in a sitemap folder: Login, which places Header and three widgets, and
 * Home, which places Slider. Options clears the content order so each test adds exactly the
 * content it checks. Generate sets a 12240 by 15840 page with 1440 margins, a 9360 by 12960
 * content area from which the column widths and screenshot heights below follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quaratia.DocumentAPI;
using Quaratia.DocumentAPI.Widgets;
using Quaratia.DocumentModel.SpecGen;
using Quaratia.Generators.FormattedDocument;
using Quaratia.Generators.FormattedDocument.Generators;
using Quaratia.Generators.FormattedDocument.Generators.DocxGenerator;
using Quaratia.Generators.Utils;
using Quaratia.Linq.Collections;
using SkiaSharp;
using Xunit;

namespace Quaratia.Generators.Tests
{
	using Document = Quaratia.Generators.FormattedDocument.Document;

	public class SpecGeneratorTests : IDisposable
	{
		private readonly RPDocument _Document = new RPDocument();
		private readonly RPMaster _Header = new RPMaster("Header");
		private readonly RPMaster _Unused = new RPMaster("Unused");
		private readonly RPMaster _Slider = new RPMaster("Slider") { Mode = RPMasterMode.CustomWidget };
		private readonly RPPage _Login = new RPPage("Login");
		private readonly RPPage _Home = new RPPage("Home");

		public SpecGeneratorTests()
		{
			FileOperations.InitTempPath();
			// Footnote numbers are set by hand; Header's Logo is 1 just like Login's User, which
			// the collapsed-masters test tells apart.
			Annotate(_Header.Diagram, _Header.Diagram.Add(new RPShape { Name = "Logo", Rectangle = new RPRectangle(0, 0, 100, 40) }), "1", "The logo");
			_Login.Diagram.Add(new RPMasterInstance { Master = _Header, Rectangle = new RPRectangle(0, 0, 100, 40) });
			Annotate(_Login.Diagram, _Login.Diagram.Add(new RPTextWidget { Name = "User", Text = "name", Rectangle = new RPRectangle(10, 60, 100, 20) }), "1", "Required field");
			Annotate(_Login.Diagram, _Login.Diagram.Add(new RPShape { Name = "Submit", Rectangle = new RPRectangle(10, 100, 60, 20), Interaction = new RPInteraction { InteractionDescription = "OnClick: Open Home" } }), "2", "Sends the form");
			// Spacer has no annotation, and its right edge at 210 is the widest point of the Login
			// page.
			_Login.Diagram.Add(new RPShape { Name = "Spacer", Rectangle = new RPRectangle(200, 100, 10, 10) });
			// Home places the Slider instance, making Slider a used master; its annotation has an
			// empty description.
			Annotate(_Home.Diagram, _Home.Diagram.Add(new RPMasterInstance { Master = _Slider, Rectangle = new RPRectangle(0, 0, 50, 50) }), "1", "");

			_Document.Packages.AddRange(new RPDiagramPackage[] { _Header, _Unused, _Slider, _Login, _Home });
			// Pages hang under a folder; the headings below list pages in this order and give the
			// folder no heading.
			var folder = new RPTreeMapNode(RPTreeMapNodeType.Folder, "Site");
			folder.ChildNodes.Add(new RPTreeMapNode(RPTreeMapNodeType.Page, _Login.PackageHandle));
			folder.ChildNodes.Add(new RPTreeMapNode(RPTreeMapNodeType.Page, _Home.PackageHandle));
			_Document.Sitemap.RootNodes.Add(folder);
			// Master order in this map is the order of the master headings.
			foreach (var master in new[] { _Header, _Unused, _Slider })
				_Document.Mastermap.RootNodes.Add(new RPTreeMapNode(RPTreeMapNodeType.Page, master.PackageHandle));
		}

		public void Dispose()
		{
			FileOperations.CleanupTempPath();
		}

		private static void Annotate(RPDiagram diagram, RPWidget widget, string footnote, string description)
		{
			var annotation = new RPAnnotation { Owner = widget, Footnote = footnote };
			annotation.SetPropertyValue("Description", description);
			diagram.Annotations.Add(annotation);
		}

		/// <summary>
		/// Clearing ContentTypeOrder removes the default content, leaving at most the given
		/// annotation table.
		/// </summary>
		private static GeneratorSpecOptions Options(AnnotationTableDefinition table = null)
		{
			var options = new GeneratorSpecOptions { GenerateEntireDocument = true, GenerateAllMasters = true, IncludePagesSection = true, IncludeMastersSection = true };
			options.ContentTypeOrder.Clear();
			if (table != null)
				options.ContentTypeOrder.Add(new AxPair<ContentType, object>(ContentType.AnnotationTable, table));
			return options;
		}

		private static AnnotationTableDefinition Table(params string[] columns)
		{
			var table = new AnnotationTableDefinition();
			foreach (var column in columns)
				table.Columns.Add(new SelectObject { TextValue = column, Selected = true });
			return table;
		}

		private Document Generate(GeneratorSpecOptions options)
		{
			var generator = new SpecGenerator
			{
				RPDocument = _Document,
				Options = options,
				DocProps = new DocumentProperties { Width = 12240, Height = 15840, LeftMargin = 1440, RightMargin = 1440, TopMargin = 1440, BottomMargin = 1440 }
			};
			// Start prepares the run and Generate carries it through, returning false when
			// cancelled.
			generator.Start();
			Assert.True(generator.Generate());
			return generator.Specification;
		}

		private static IEnumerable<BlockElement> Blocks(Document document)
		{
			return document.Sections.SelectMany(section => section.Blocks);
		}

		private static List<string> Headings(Document document)
		{
			return Blocks(document).OfType<Heading>().Select(heading => string.Concat(heading.Content.OfType<Run>().Select(run => run.Text))).ToList();
		}

		/// <summary>
		/// Picks the table at index among all tables in document order; each cell becomes the
		/// concatenated text of its paragraphs' runs.
		/// </summary>
		private static List<List<string>> Rows(Document document, int index = 0)
		{
			var table = Blocks(document).OfType<SpecTable>().ElementAt(index);
			return Enumerable.Range(0, table.RowCount).Select(i => table.GetRow(i).Cells
				.Select(cell => string.Concat(cell.Content.OfType<Paragraph>().SelectMany(p => p.Content).OfType<Run>().Select(run => run.Text))).ToList()).ToList();
		}

		[Fact]
		public void GeneratesSpecificationFromPrototype()
		{
			// Login only, with used masters: Header is generated, while Unused and Slider, placed
			// only on Home, are not.
			var table = Table("Footnote", "Label", "Description", "Interactions");
			table.OnlyWidgetsWithFootnotes = true;
			var options = Options(table);
			options.IncludePagesSectionHeader = true;
			options.ContentTypeOrder.Insert(0, new AxPair<ContentType, object>(ContentType.Screenshot, null));
			options.ShowFootnotesOnScreenshot = true;
			options.GenerateEntireDocument = false;
			options.PageIdsToGenerate.Add(_Login.PackageHandle.Value);
			options.OnlyGenerateUsedMasters = true;

			var spec = Generate(options);

			// "Pages" comes from the pages-section header option.
			Assert.Equal(new[] { "Pages", "Login", "Header" }, Headings(spec));
			Assert.Equal(new[]
			{
				new List<string> { "Footnote", "Label", "Description", "Interactions" },
				new List<string> { "1", "User", "Required field", "" },
				new List<string> { "2", "Submit", "Sends the form", "OnClick: Open Home" },
			}, Rows(spec));
			// The second table is Header's, listing its Logo footnote.
			Assert.Equal(new[] { "1", "Logo", "The logo", "" }, Rows(spec, 1)[1]);
			var images = Blocks(spec).OfType<Paragraph>().SelectMany(p => p.Content).OfType<Image>().ToList();
			// One screenshot for Login and one for Header, both as files.
			Assert.Equal(2, images.Count);
			Assert.Equal(ImageSource.File, images[0].Source);
			// Login's screenshot spans from 0 to Spacer's right edge, 200 + 10 = 210.
			Assert.Equal(210, images[0].Width);
		}

		/// <summary>
		/// Restricts the options to Login alone, without the masters section.
		/// </summary>
		private List<string> OnlyLogin(GeneratorSpecOptions options)
		{
			options.GenerateEntireDocument = false;
			options.PageIdsToGenerate.Add(_Login.PackageHandle.Value);
			options.IncludeMastersSection = false;
			return Headings(Generate(options));
		}

		[Fact]
		public void GeneratesChosenPagesOrEntireDocument()
		{
			var entire = Options();
			entire.IncludeMastersSection = false;
			// Entire document: both pages in sitemap order.
			Assert.Equal(new[] { "Login", "Home" }, Headings(Generate(entire)));

			var chosen = Options();
			chosen.GenerateEntireDocument = false;
			chosen.PageIdsToGenerate.Add(_Home.PackageHandle.Value);
			chosen.IncludeMastersSection = false;
			Assert.Equal(new[] { "Home" }, Headings(Generate(chosen)));
		}

		[Fact]
		public void FiltersMastersByUseAndCustomWidgets()
		{
			var all = Options();
			all.IncludePagesSection = false;
			// All masters appear in master-map order.
			Assert.Equal(new[] { "Header", "Unused", "Slider" }, Headings(Generate(all)));

			var used = Options();
			used.IncludePagesSection = false;
			used.OnlyGenerateUsedMasters = true;
			// Used masters only: Header placed on Login and Slider on Home; Unused is dropped.
			Assert.Equal(new[] { "Header", "Slider" }, Headings(Generate(used)));

			// The same options, now also excluding custom widgets, drop Slider.
			used.ExcludeCustomWidgets = true;
			Assert.Equal(new[] { "Header" }, Headings(Generate(used)));
		}

		/// <summary>
		/// Each case filters on the Label column; with footnote-only rows the candidates are User
		/// and Submit. List values are separated by semicolons, and rows keep their own order, so
		/// ORLIST "Submit;User" still gives User before Submit.
		/// </summary>
		[Theory]
		[InlineData(FilterComparitor.REQUIRE, "User", "User")]
		[InlineData(FilterComparitor.DISALLOW, "User", "Submit")]
		[InlineData(FilterComparitor.STRINGCONTAINS, "ub", "Submit")]
		[InlineData(FilterComparitor.STRINGNOTCONTAINS, "ub", "User")]
		[InlineData(FilterComparitor.ORLIST, "Submit;User", "User,Submit")]
		[InlineData(FilterComparitor.NORLIST, "User;Other", "Submit")]
		public void FiltersAnnotationTableRows(FilterComparitor comparitor, string value, string labels)
		{
			var table = Table("Label");
			table.OnlyWidgetsWithFootnotes = true;
			table.ApplyCustomFilter = true;
			table.FilterField = "Label";
			table.FilterComparitor = comparitor;
			table.FilterValue = value;
			var options = Options(table);
			OnlyLogin(options);

			var spec = Generate(options);

			Assert.Equal(labels.Split(','), Rows(spec).Skip(1).Select(row => row[0]));
		}

		[Fact]
		public void RemovesEmptyRowsAndColumns()
		{
			var table = Table("Label", "Tooltip", "Description");
			var options = Options(table);
			OnlyLogin(options);
			// Without removal every Login widget gets a row, Spacer's included, and the Tooltip
			// column stays although empty.
			var kept = Rows(Generate(options));
			Assert.Equal(new[] { "Label", "Tooltip", "Description" }, kept[0]);
			Assert.Contains(new List<string> { "Spacer", "", "" }, kept);

			// With both options, the empty Tooltip column and Spacer's row go; Spacer's label
			// alone does not keep a row.
			table.RemoveEmptyRows = true;
			table.RemoveEmptyColumns = true;
			Assert.Equal(new[]
			{
				new List<string> { "Label", "Description" },
				new List<string> { "User", "Required field" },
				new List<string> { "Submit", "Sends the form" },
			}, Rows(Generate(options)));
		}

		[Fact]
		public void PrefixesMasterFootnotesWhenMastersAreCollapsedIntoPages()
		{
			var table = Table("Footnote", "Label");
			table.OnlyWidgetsWithFootnotes = true;
			var options = Options(table);
			options.CollapseMastersIntoPagesSection = true;
			OnlyLogin(options);

			// Page footnotes 1 and 2 come first, then Header's Logo footnote, shown as A1 and so
			// distinct from the page's own 1.
			Assert.Equal(new[] { "1", "2", "A1" }, Rows(Generate(options)).Skip(1).Select(row => row[0]));
		}

		[Fact]
		public void SplitsTwoColumnPagesAtTheColumnBreak()
		{
			var table = Table("Label");
			table.OnlyWidgetsWithFootnotes = true;
			var options = Options();
			options.TwoColumnLayout = true;
			// The content width is 12240 - 2 * 1440 = 9360; a quarter gives the left column 2340,
			// and the right gets 6300, leaving 720 between them.
			options.LeftColumnWidthPercent = 0.25;
			options.ContentTypeOrder.Add(new AxPair<ContentType, object>(ContentType.Screenshot, null));
			options.ContentTypeOrder.Add(new AxPair<ContentType, object>(ContentType.ColumnBreak, null));
			options.ContentTypeOrder.Add(new AxPair<ContentType, object>(ContentType.AnnotationTable, table));
			OnlyLogin(options);

			var columns = Generate(options).Sections.Single(section => section.NumCols == 2);

			Assert.Equal(new[] { 2340, 6300 }, columns.ColWidths);
			var blocks = columns.Blocks.ToList();
			var image = blocks.FindIndex(block => block is Paragraph p && p.Content.OfType<Image>().Any());
			// The column break is a paragraph starting with a ColumnBreak; the order checked is
			// screenshot, break, table.
			var columnBreak = blocks.FindIndex(block => block is Paragraph p && p.Content.FirstOrDefault() is ColumnBreak);
			Assert.True(image < columnBreak && columnBreak < blocks.FindIndex(block => block is SpecTable));
		}

		[Fact]
		public void SlicesTallScreenshotsOnlyWhenAllowed()
		{
			var tall = new RPPage("Tall");
			// A widget 2000 high makes the page taller than one page's content area.
			Annotate(tall.Diagram, tall.Diagram.Add(new RPShape { Name = "Long list", Rectangle = new RPRectangle(0, 0, 100, 2000) }), "1", "");
			_Document.Packages.Add(tall);
			_Document.Sitemap.RootNodes.Add(new RPTreeMapNode(RPTreeMapNodeType.Page, tall.PackageHandle));
			var options = Options();
			options.ContentTypeOrder.Add(new AxPair<ContentType, object>(ContentType.Screenshot, null));
			options.GenerateEntireDocument = false;
			options.PageIdsToGenerate.Add(tall.PackageHandle.Value);
			options.IncludeMastersSection = false;

			var whole = Blocks(Generate(options)).OfType<Paragraph>().SelectMany(p => p.Content).OfType<Image>().ToList();
			Assert.Single(whole);
			// Without breaking, the one image is shrunk to 864, which is the 12960-twip content
			// height at 96 pixels per inch.
			Assert.Equal(864, whole[0].Height);

			options.AllowScreenshotsToBreak = true;
			var slices = Blocks(Generate(options)).OfType<Paragraph>().SelectMany(p => p.Content).OfType<Image>().ToList();
			// Allowed to break, the 2000-high page is cut into full slices of 864 and a remainder:
			// 864 + 864 + 272 = 2000.
			Assert.Equal(new[] { 864, 864, 272 }, slices.Select(image => image.Height));
		}

		[Fact]
		public void ReportsProgressAndStopsWhenCancelled()
		{
			var generator = new SpecGenerator { RPDocument = _Document, Options = Options() };
			var progress = new List<double>();
			generator.StatusUpdated += (sender, e) => progress.Add(generator.PercentCompleted);
			generator.Start();
			while (!generator.IsCompleted)
				generator.Continue();
			// Driven step by step, StatusUpdated reports 0 twice, then each 20 percent, then 100
			// twice.
			Assert.Equal(new double[] { 0, 0, 20, 40, 60, 80, 100, 100 }, progress);

			var cancelled = new SpecGenerator { RPDocument = _Document, Options = Options() };
			// The handler requests cancellation once progress reaches 40; Generate then returns
			// false, the run counts as completed, and progress stays at 40.
			cancelled.StatusUpdated += (sender, e) => cancelled.CancelRequested = cancelled.PercentCompleted >= 40;
			cancelled.Start();
			Assert.False(cancelled.Generate());
			Assert.True(cancelled.IsCompleted);
			Assert.Equal(40, cancelled.PercentCompleted);
		}

		private static List<Image> Images(Document document)
		{
			return Blocks(document).OfType<Paragraph>().SelectMany(p => p.Content).OfType<Image>().ToList();
		}

		/// <summary>
		/// Adds the page to the document and the sitemap and generates only its screenshot, without
		/// masters.
		/// </summary>
		private Document GenerateScreenshots(RPPage page, GeneratorSpecOptions options)
		{
			_Document.Packages.Add(page);
			_Document.Sitemap.RootNodes.Add(new RPTreeMapNode(RPTreeMapNodeType.Page, page.PackageHandle));
			options.ContentTypeOrder.Add(new AxPair<ContentType, object>(ContentType.Screenshot, null));
			options.GenerateEntireDocument = false;
			options.PageIdsToGenerate.Add(page.PackageHandle.Value);
			options.IncludeMastersSection = false;
			return Generate(options);
		}

		[Fact]
		public void DrawsFootnoteMarkersBesideWidgetsAndInsideTableCells()
		{
			var page = new RPPage("Form");
			// The shape from (50, 50) to (150, 90) carries two footnotes and a table cell at (50,
			// 150) a third; the far shape at (300, 300) extends the image.
			var shape = page.Diagram.Add(new RPShape { Rectangle = new RPRectangle(50, 50, 100, 40) });
			Annotate(page.Diagram, shape, "1", "");
			Annotate(page.Diagram, shape, "2", "");
			var table = page.Diagram.Add(new RPTable { Rectangle = new RPRectangle(50, 150, 100, 40) });
			Annotate(page.Diagram, table.Add(new RPTableCell { Rectangle = new RPRectangle(0, 0, 100, 40) }), "3", "");
			page.Diagram.Add(new RPShape { Rectangle = new RPRectangle(300, 300, 10, 10) });
			var options = Options();
			options.ShowFootnotesOnScreenshot = true;

			// The screenshot file is decoded; its pixel coordinates match the page coordinates
			// used above.
			using (var screenshot = SKBitmap.Decode((string)Images(GenerateScreenshots(page, options)).Single().ImageData))
			{
				var marker = new SKColor(255, 214, 0);
				// The two markers sit side by side at x 136 and 164, around the shape's right edge
				// at 150 and at y 36, above its top at 50, while (136, 60) inside the shape stays
				// white.
				Assert.Equal(marker, screenshot.GetPixel(136, 36));
				Assert.Equal(marker, screenshot.GetPixel(164, 36));
				Assert.Equal(SKColors.White, screenshot.GetPixel(136, 60));
				// The cell's marker is drawn inside the cell's top-right corner at (148, 152);
				// just right of the cell, at 152, is white.
				Assert.Equal(marker, screenshot.GetPixel(148, 152));
				Assert.Equal(SKColors.White, screenshot.GetPixel(152, 152));
			}
		}

		[Fact]
		public void ScreenshotsASubmenuBelowTheCellItOpensFrom()
		{
			var page = new RPPage("Menus");
			var menu = page.Diagram.Add(new RPMenu { Name = "Main menu", Rectangle = new RPRectangle(0, 0, 200, 30) });
			var menuTable = menu.Add(new RPTable { Rectangle = new RPRectangle(0, 0, 200, 30) });
			var fileCell = menuTable.Add(new RPTableCell { Rectangle = new RPRectangle(0, 0, 100, 30) });
			menuTable.Add(new RPTableCell { Rectangle = new RPRectangle(100, 0, 100, 30) });
			// The submenu hangs from the File cell, 30 below the menu's top.
			var submenu = menu.AddSubMenu(fileCell, new RPMenu { IsVertical = true, Rectangle = new RPRectangle(0, 30, 100, 60) });
			var submenuTable = submenu.Add(new RPTable { Rectangle = new RPRectangle(0, 0, 100, 60) });
			Annotate(page.Diagram, submenuTable.Add(new RPTableCell { Rectangle = new RPRectangle(0, 0, 100, 30) }), "2", "");
			submenuTable.Add(new RPTableCell { Rectangle = new RPRectangle(0, 30, 100, 30) });
			var options = Options();
			options.IncludeSubMenus = true;
			options.ShowFootnotesOnScreenshot = true;

			var spec = GenerateScreenshots(page, options);

			// The menu gets its own heading after the page's.
			Assert.Equal(new[] { "Menus", "Main menu" }, Headings(spec));
			var image = Images(spec).Last();
			// The submenu shot spans the File cell and the submenu below it: 100 wide, 30 + 60 =
			// 90 high.
			Assert.Equal(new[] { 100, 90 }, new[] { image.Width, image.Height });
			using (var screenshot = SKBitmap.Decode((string)image.ImageData))
			{
				// The marker lands in the annotated submenu cell's top-right corner at (98, 32),
				// while the File cell above stays white at (98, 2).
				Assert.Equal(new SKColor(255, 214, 0), screenshot.GetPixel(98, 32));
				Assert.Equal(SKColors.White, screenshot.GetPixel(98, 2));
			}
		}

		[Fact]
		public void TakesAScreenshotPerAffectedAdaptiveView()
		{
			var page = new RPPage("Responsive");
			var shape = page.Diagram.Add(new RPShape { Rectangle = new RPRectangle(0, 0, 300, 40) });
			Annotate(page.Diagram, shape, "1", "");
			var tablet = new RPAdaptiveView { Name = "Tablet" };
			// Only Tablet moves the shape; Phone keeps every base rectangle.
			tablet.Rectangles[shape] = new RPRectangle(0, 0, 200, 40);
			var phone = new RPAdaptiveView { Name = "Phone" };
			page.AdaptiveViews.AddRange(new[] { tablet, phone });

			var spec = GenerateScreenshots(page, Options());

			// Phone matches the base, so they share one screenshot and heading; Tablet differs and
			// gets its own, 200 wide against 300.
			Assert.Equal(new[] { "Responsive", "Base, Phone", "Tablet" }, Headings(spec));
			Assert.Equal(new[] { 300, 200 }, Images(spec).Select(image => image.Width));
		}
	}
}
