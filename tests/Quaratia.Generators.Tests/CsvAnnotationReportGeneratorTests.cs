/*
 * Exercises the CSV annotation report generator against one in-memory document: two pages, three
 * masters with different modes, a page annotation, annotated objects, a list, a dynamic panel
 * state and an ownerless annotation. The constructor builds that document and a fresh temporary
 * folder for each test; Configuration turns column lists into a configuration, Generate runs the
 * generator, and Read decodes the written file. The expected rows show the output format: UTF-16
 * with a byte-order mark, tab-separated cells, CRLF row ends, and cells quoted when they hold a
 * tab, comma, quote or line break.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Quaratia.DocumentModel;
using Quaratia.DocumentModel.Generators;
using Quaratia.DocumentModel.Objects;
using Quaratia.DocumentModel.Saving;
using Quaratia.DocumentModel.SpecGen;
using Quaratia.Generators.Generators;
using Xunit;

namespace Quaratia.Generators.Tests
{
	public class CsvAnnotationReportGeneratorTests : IDisposable
	{
		private readonly string _Dir = Path.Combine(Path.GetTempPath(), "csv-tests-" + Guid.NewGuid());
		/// <summary>
		/// Saved so Dispose can put back the PATH that the constructor replaces.
		/// </summary>
		private readonly string _Path = Environment.GetEnvironmentVariable("PATH");
		private readonly PersistableDocument _Document = new PersistableDocument();
		private readonly PackageInfo _Login = new PackageInfo { PackageName = "Login" };
		private readonly PackageInfo _Home = new PackageInfo { PackageName = "Home" };
		private readonly MasterPackageInfo _Header = new MasterPackageInfo { PackageName = "Header" };
		private readonly MasterPackageInfo _Logo = new MasterPackageInfo { PackageName = "Logo", Mode = MasterMode.Background };
		private readonly MasterPackageInfo _Slider = new MasterPackageInfo { PackageName = "Slider", Mode = MasterMode.CustomWidget };
		private readonly Page _LoginPage;
		private readonly Page _HomePage;

		public CsvAnnotationReportGeneratorTests()
		{
			Directory.CreateDirectory(_Dir);
			// Until Dispose restores the saved value, PATH names only this test's empty folder;
			// the change is process-wide.
			Environment.SetEnvironmentVariable("PATH", _Dir);
			// Login uses Header and Header uses Logo, so Logo counts as used by Login only through
			// Header, which the master filter test relies on.
			_Login.ReferencedPackageIds.Add(_Header.PackageId);
			_Header.ReferencedPackageIds.Add(_Logo.PackageId);
			_LoginPage = new Page(_Login);
			// The CRLF in this value comes out as a lone LF inside a quoted cell, so the CRLF row
			// split in Read stays intact.
			_LoginPage.Annotation.SetPropertyValue("Default", "Signs in, then\r\nopens Home");
			_LoginPage.IxMap.Add("OnPageLoad", "Focus User");
			// The tab in the text forces the Label cell to be quoted.
			var button = _LoginPage.DiagramObjects.Add(new DiagramObject { Name = "Submit", Text = "Go\tnow", X = 10, Y = 100, Width = 60, Height = 20 });
			button.IxMap.Add("OnClick", "Open Home");
			Annotate(_LoginPage.Diagram, button, "Sends the form");
			// Quotes inside the tooltip are doubled and the whole cell is quoted.
			var user = _LoginPage.DiagramObjects.Add(new DiagramObject { Name = "User", ToolTip = "Your \"name\", please", X = 10, Y = 60, Width = 100, Height = 20 });
			Annotate(_LoginPage.Diagram, user, "Required, always");
			// The list has its second option selected and carries no annotation, so footnote-only
			// reports leave it out.
			_LoginPage.DiagramObjects.Add(new ListObject { Name = "Country", X = 200, Y = 60, Options = { "France", "Italy" }, SelectedIndices = { 1 } });
			// An annotation with no owner still becomes a footnote row, numbered after the owned
			// ones, with empty object cells.
			_LoginPage.Diagram.Annotations.Add(new Annotation());
			_HomePage = new Page(_Home);
			// An unnamed panel; objects in its state are reported under the path "Home - Dynamic
			// Panel 1 - Sale".
			var panel = _HomePage.DiagramObjects.Add(new DynamicPanel { Name = "", X = 0, Y = 0 });
			var state = new PanelDiagram(panel, "Sale");
			panel.PanelDiagrams.Add(state);
			Annotate(_HomePage.Diagram, state.DiagramObjects.Add(new DiagramObject { Name = "Banner" }), "Links to the sale");

			_Document.AddPackage(_Login, _LoginPage);
			_Document.AddPackage(_Home, _HomePage);
			_Document.AddPackage(_Header, new PageFragment(_Header));
			_Document.AddPackage(_Logo, null);
			// Logo and Slider are registered without content; Slider's custom-widget mode lets
			// IncludeCustomWidgetMasters drop it.
			_Document.AddPackage(_Slider, null);
			// Pages sit under one root node that names no package; their order here gives the page
			// numbers 1 and 2.
			_Document.PageTree.Add(new DocumentTreeNode { ChildNodes = { new DocumentTreeNode { PackageId = _Login.PackageId }, new DocumentTreeNode { PackageId = _Home.PackageId } } });
			// Master order in this tree gives the component numbers 1 to 3.
			foreach (var master in new[] { _Header, _Logo, _Slider })
				_Document.MasterTree.Add(new DocumentTreeNode { PackageId = master.PackageId });
		}

		/// <summary>
		/// Deleting recursively also removes every report the test wrote.
		/// </summary>
		public void Dispose()
		{
			Environment.SetEnvironmentVariable("PATH", _Path);
			Directory.Delete(_Dir, true);
		}

		private static void Annotate(Diagram diagram, DiagramObject owner, string description)
		{
			var annotation = new Annotation { OwnerId = owner.UniqueIdentifier };
			annotation.SetPropertyValue("Description", description);
			diagram.Annotations.Add(annotation);
		}

		/// <summary>
		/// Passing null for either column list switches that report off; every listed column is
		/// added as selected, in the given order.
		/// </summary>
		private CsvAnnotationReportGeneratorConfiguration Configuration(string[] pageColumns, string[] objectColumns)
		{
			var configuration = new CsvAnnotationReportGeneratorConfiguration
			{
				CurrentDocument = _Document,
				GenerateAllPages = true,
				GenerateAllMasters = true,
				IncludeCustomWidgetMasters = true,
				GeneratePageReport = pageColumns != null,
				PageReportPath = Path.Combine(_Dir, "pages.csv"),
				GenerateObjectReport = objectColumns != null,
				ObjectReportPath = Path.Combine(_Dir, "objects.csv")
			};
			foreach (var column in pageColumns ?? new string[0])
				configuration.NotesPropertyNameSelectObjects.Add(new SelectObject { TextValue = column, Selected = true });
			foreach (var column in objectColumns ?? new string[0])
				configuration.AnnotationPropertyNameSelectObjects.Add(new SelectObject { TextValue = column, Selected = true });
			return configuration;
		}

		private bool Generate(GeneratorConfiguration configuration)
		{
			// The generator receives the document both through the configuration and as the file's
			// document.
			return new CsvAnnotationReportGenerator().Generate(configuration, new DocumentFile { Document = _Document });
		}

		private string[] Read(string name)
		{
			var bytes = File.ReadAllBytes(Path.Combine(_Dir, name));
			// The byte-order mark must be FF FE, UTF-16 little-endian; the rest is decoded and
			// split on CRLF, so a file ending in CRLF yields a last empty element.
			Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes.Take(2));
			return Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2).Split("\r\n");
		}

		[Fact]
		public void WritesPageAndObjectReports()
		{
			var configuration = Configuration(new[] { "Page/Component", "Page/Component name", "Page/Component number", "Component behavior", "Interactions", "Default" },
				new[] { "Footnote number", "Page/Component name", "Name", "Description" });
			configuration.OnlyWidgetsWithFootnotes = true;

			Assert.True(Generate(configuration));

			// Pages and masters share this report: pages numbered 1 and 2, masters numbered again
			// from 1 with their mode under Component behavior, and interactions shown as "event:
			// action".
			Assert.Equal(new[]
			{
				"Page/Component\tPage/Component name\tPage/Component number\tComponent behavior\tInteractions\tDefault",
				"Page\tLogin\t1\t\tOnPageLoad: Focus User\t\"Signs in, then\nopens Home\"",
				"Page\tHome\t2\t\t\t",
				"Component\tHeader\t1\tNormal\t\t",
				"Component\tLogo\t2\tBackground\t\t",
				"Component\tSlider\t3\tCustom widget\t\t",
				"",
			}, Read("pages.csv"));
			// Country has no annotation and is left out; rows follow the order the annotations
			// were added, Submit before User, and numbering restarts at 1 for Home's panel state.
			Assert.Equal(new[]
			{
				"Footnote number\tPage/Component name\tName\tDescription",
				"1\tLogin\tSubmit\tSends the form",
				"2\tLogin\tUser\t\"Required, always\"",
				"3\tLogin\t\t",
				"1\tHome - Dynamic Panel 1 - Sale\tBanner\tLinks to the sale",
				"",
			}, Read("objects.csv"));
		}

		[Fact]
		public void FiltersMastersByUseAndCustomWidgets()
		{
			// Only Login is chosen: Header is used directly and Logo through Header, while Slider,
			// placed nowhere, is dropped.
			var configuration = Configuration(new[] { "Page/Component name" }, null);
			configuration.GenerateAllPages = false;
			configuration.PageIdsToGenerate.Add(_Login.PackageId);
			configuration.OnlyGenerateUsedMasters = true;
			Generate(configuration);
			Assert.Equal(new[] { "Page/Component name", "Login", "Header", "Logo", "" }, Read("pages.csv"));

			// With all pages generated again, turning custom-widget masters off removes Slider
			// alone.
			configuration = Configuration(new[] { "Page/Component name" }, null);
			configuration.IncludeCustomWidgetMasters = false;
			Generate(configuration);
			Assert.Equal(new[] { "Page/Component name", "Login", "Home", "Header", "Logo", "" }, Read("pages.csv"));
		}

		[Fact]
		public void ListsObjectsByPositionWithTheirSpecialColumns()
		{
			// OnlyWidgetsWithFootnotes is off, so every object is listed, sorted by Y and then X:
			// User and Country at 60, Submit at 100.
			var configuration = Configuration(null, new[] { "Name", "Label", "Tooltip", "Interactions", "List options", "Location and size", "Page/Component Id", "Description" });

			Generate(configuration);

			var rows = Read("objects.csv");
			Assert.Equal("Name\tLabel\tTooltip\tInteractions\tList options\tLocation and size\tPage/Component Id\tDescription", rows[0]);
			// Location and size reads "X, Y; Width, Height", and the Id column holds the page's
			// package id as 32 hex digits without hyphens.
			Assert.Equal("User\t\t\"Your \"\"name\"\", please\"\t\t\t\"10, 60; 100, 20\"\t" + _Login.PackageId.ToString("N") + "\t\"Required, always\"", rows[1]);
			Assert.StartsWith("Country\t\t\t\t\"France\nItaly (selected)\"\t", rows[2]);
			Assert.StartsWith("Submit\t\"Go\tnow\"\t\tOnClick: Open Home\t", rows[3]);
			// The ownerless annotation gives a row with only the page id filled.
			Assert.Equal("\t\t\t\t\t\t" + _Login.PackageId.ToString("N") + "\t", rows[4]);
			// For an object inside a panel state the id cell starts with the page id and " - ";
			// only that prefix is checked, and Banner's unset geometry shows as zeros.
			Assert.Equal("Banner\t\t\t\t\t\"0, 0; 0, 0\"\t" + _Home.PackageId.ToString("N") + " - ", rows[6].Substring(0, rows[6].IndexOf(" - ") + 3));
		}

		[Fact]
		public void RefusesOtherConfigurationsAndReportsUnwritablePaths()
		{
			// A configuration of the base type is refused with false rather than an exception.
			Assert.False(Generate(new GeneratorConfiguration { CurrentDocument = _Document }));

			var configuration = Configuration(new[] { "Page/Component name" }, null);
			// Writing into a folder that does not exist fails; standard error is captured so the
			// message can be checked, and restored in finally even if an assertion throws.
			configuration.PageReportPath = Path.Combine(_Dir, "missing", "pages.csv");
			var error = new StringWriter();
			var standardError = Console.Error;
			Console.SetError(error);
			try
			{
				Assert.False(Generate(configuration));
			}
			finally
			{
				Console.SetError(standardError);
			}
			Assert.Contains("There was a problem generating the reports.", error.ToString());
			// The generator reports the failure without creating the missing folder.
			Assert.False(Directory.Exists(Path.Combine(_Dir, "missing")));
		}
	}
}
