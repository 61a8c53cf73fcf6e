/*
 * Builds a small prototype in memory, turns it into a Word specification, then writes two CSV
 * annotation reports beside it. Main drives the whole flow. BuildPrototype and BuildOptions feed a
 * SpecGenerator, which is stepped until it completes. Its Specification goes to a DocxGenerator
 * along with the template. BuildReportConfiguration then builds a second, separate document model
 * for the CSV generator. Annotate and AnnotateObject attach descriptions to widgets in these two
 * models, and the temporary path is set up before any generation and released afterwards, even
 * when a step throws.
 */
using System;
using System.IO;
using Quaratia.DocumentAPI;
using Quaratia.DocumentAPI.Widgets;
using Quaratia.DocumentModel;
using Quaratia.DocumentModel.Generators;
using Quaratia.DocumentModel.Objects;
using Quaratia.DocumentModel.Saving;
using Quaratia.DocumentModel.SpecGen;
using Quaratia.Generators.Generators;
using Quaratia.Generators.FormattedDocument.Generators;
using Quaratia.Generators.FormattedDocument.Generators.DocxGenerator;
using Quaratia.Generators.Utils;
using Quaratia.Linq.Collections;
using Quaratia.Platform.ObjectPersistanceContext.Annotations;

namespace SpecExample
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			// Exactly two arguments are accepted, the template and then the output; anything else
			// prints the usage text and returns 1 before any temporary path is created.
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: SpecExample TEMPLATE.docx OUTPUT.docx");
				return 1;
			}

			// The temp path is prepared before generation and the finally block releases it, so an
			// exception still cleans up and then propagates without reaching return 0.
			FileOperations.InitTempPath();
			try
			{
				var spec = new SpecGenerator
				{
					RPDocument = BuildPrototype(),
					Options = BuildOptions(),
					DocProps = new DocumentProperties { Width = 12240, Height = 15840, LeftMargin = 1440, RightMargin = 1440, TopMargin = 1440, BottomMargin = 1440 }
				};
				// On each update the handler reads the generator's progress properties; the format
				// pads the percentage to five characters and shows no decimals.
				spec.StatusUpdated += (sender, e) => Console.WriteLine($"{spec.PercentCompleted,5:0}% {spec.StatusMessage}");
				// Generation runs in steps: Start begins it and Continue is called until
				// IsCompleted, so Specification is read only after the last step.
				spec.Start();
				while (!spec.IsCompleted)
					spec.Continue();

				// The output path is made absolute here, and it is used below both in the console
				// message and as the base for the CSV file names.
				var generator = new DocxGenerator
				{
					InputDocumentPath = args[0],
					OutputDocumentPath = Path.GetFullPath(args[1]),
					Document = spec.Specification,
					WordOptions = new WordSpecOptions()
				};
				generator.Generate();

				Console.WriteLine("Written: " + generator.OutputDocumentPath);
				// MissingStyles may be null, and string.Join throws on a null array, so an empty
				// array stands in and an empty list is printed.
				Console.WriteLine("Missing styles: " + string.Join(", ", generator.MissingStyles ?? new string[0]));
				// The flag is negated, so this prints True when InsertionIdNotFoundInDocument is
				// false.
				Console.WriteLine("Marker found: " + !generator.InsertionIdNotFoundInDocument);

				// Path.ChangeExtension with null strips the extension, so an output of
				// out/spec.docx gives out/spec-pages.csv and out/spec-objects.csv.
				var reports = BuildReportConfiguration(Path.ChangeExtension(generator.OutputDocumentPath, null));
				// The CSV generator receives the report configuration plus a DocumentFile wrapping
				// that configuration's PersistableDocument, not the RPDocument used for the Word
				// output.
				new CsvAnnotationReportGenerator().Generate(reports, new DocumentFile { Document = reports.CurrentDocument });
				Console.WriteLine("Written: " + reports.PageReportPath);
				Console.WriteLine("Written: " + reports.ObjectReportPath);
			}
			finally
			{
				FileOperations.CleanupTempPath();
			}
			return 0;
		}

		/// <summary>
		/// Creates one master and two pages and places the Header master on both pages through
		/// RPMasterInstance, so both pages list it in UsedMasters. Footnote strings restart at 1 in
		/// each diagram, because an annotation lives in the diagram that its widget resolves to.
		/// </summary>
		private static RPDocument BuildPrototype()
		{
			var document = new RPDocument();

			var header = new RPMaster("Header");
			// Diagram.Add returns the widget it was given, so the new shape can be annotated right
			// away.
			var logo = header.Diagram.Add(new RPShape { Name = "Logo", Rectangle = new RPRectangle(10, 10, 120, 40) });
			Annotate(header.Diagram, logo, "1", "Shows the company logo.");
			header.Diagram.Add(new RPTextWidget { Name = "Title", Text = "Quaratia Shop", Rectangle = new RPRectangle(150, 20, 200, 24) });

			var login = new RPPage("Login");
			// Page notes go on NotesAnnotation, which has no owner widget; the Default value is an
			// AxAttributedString, so IsRichTextValue reports true for it.
			login.NotesAnnotation.SetPropertyValue("Default", new AxAttributedString("The user signs in here.\nNew users follow the register link."));
			login.Interaction = new RPInteraction { InteractionDescription = "OnPageLoad: Set focus on User name" };
			login.Diagram.Add(new RPMasterInstance { Name = "Header", Master = header, Rectangle = new RPRectangle(0, 0, 400, 60) });
			var user = login.Diagram.Add(new RPTextWidget { Name = "User name", Text = "user@example.com", ToolTip = "Your e-mail address", Rectangle = new RPRectangle(40, 90, 200, 28) });
			Annotate(login.Diagram, user, "1", "Required. An e-mail address.");
			var button = login.Diagram.Add(new RPShape { Name = "Sign in", Rectangle = new RPRectangle(40, 140, 100, 30), Interaction = new RPInteraction { InteractionDescription = "OnClick: Open Home" } });
			Annotate(login.Diagram, button, "2", "Signs the user in.");

			var home = new RPPage("Home");
			home.Diagram.Add(new RPMasterInstance { Name = "Header", Master = header, Rectangle = new RPRectangle(0, 0, 400, 60) });
			var panel = home.Diagram.Add(new RPDynamicPanel { Name = "Offers", Rectangle = new RPRectangle(20, 80, 300, 150) });
			Annotate(home.Diagram, panel, "1", "Rotates the offers every five seconds.");
			// Each state is its own RPPanelDiagram owned by the panel, and a banner's Diagram
			// resolves to that state, so its annotation is added to the state rather than to the
			// page.
			foreach (var stateName in new[] { "Spring sale", "Summer sale" })
			{
				var state = new RPPanelDiagram(panel, stateName);
				var banner = state.Add(new RPShape { Name = stateName + " banner", Rectangle = new RPRectangle(10, 10, 260, 110) });
				Annotate(state, banner, "1", "The " + stateName.ToLower() + " banner.");
				// A state has to be in PanelStates for FlattenWidgets and UsedMasters to reach its
				// widgets.
				panel.PanelStates.Add(state);
			}

			var menu = home.Diagram.Add(new RPMenu { Name = "Main menu", Rectangle = new RPRectangle(20, 250, 200, 30) });
			// Add on a widget also returns its argument, so this chain puts the table into the
			// menu and the Account cell into the table.
			var account = menu.Add(new RPTable { Rectangle = new RPRectangle(0, 0, 200, 30) }).Add(new RPTableCell { Name = "Account", Rectangle = new RPRectangle(0, 0, 100, 30) });
			// AddSubMenu records the Account cell as the submenu's parent cell and nests the
			// submenu under the menu, not under the cell.
			var submenu = menu.AddSubMenu(account, new RPMenu { IsVertical = true, Rectangle = new RPRectangle(0, 30, 100, 30) });
			var signOut = submenu.Add(new RPTable { Rectangle = new RPRectangle(0, 0, 100, 30) }).Add(new RPTableCell { Name = "Sign out", Rectangle = new RPRectangle(0, 0, 100, 30) });
			// Sign out sits several widgets deep, but its Diagram walks up the parents to
			// home.Diagram, so its annotation belongs there for FootnoteNumber to find it.
			Annotate(home.Diagram, signOut, "2", "Signs the user out.");

			// LoadPackage and the master-usage queries search Packages; the sitemap nodes below
			// hold only handles, which compare by their Guid value.
			document.Packages.AddRange(new RPDiagramPackage[] { header, login, home });
			var folder = new RPTreeMapNode(RPTreeMapNodeType.Folder, "Shop");
			folder.ChildNodes.Add(new RPTreeMapNode(RPTreeMapNodeType.Page, login.PackageHandle));
			folder.ChildNodes.Add(new RPTreeMapNode(RPTreeMapNodeType.Page, home.PackageHandle));
			document.Sitemap.RootNodes.Add(folder);
			// Pages sit in Sitemap under a folder node whose value is the folder name, and the
			// master sits in Mastermap.
			document.Mastermap.RootNodes.Add(new RPTreeMapNode(RPTreeMapNodeType.Page, header.PackageHandle));
			return document;
		}

		/// <summary>
		/// The footnote is stored as a string; RPWidget.FootnoteNumber parses it, so a non-numeric
		/// footnote reads as -1.
		/// </summary>
		private static void Annotate(RPDiagram diagram, RPWidget widget, string footnote, string description)
		{
			var annotation = new RPAnnotation { Owner = widget, Footnote = footnote };
			annotation.SetPropertyValue("Description", description);
			diagram.Annotations.Add(annotation);
		}

		/// <summary>
		/// Defines an annotation table limited to footnoted widgets, with four selected columns,
		/// and attaches it to the options through ContentTypeOrder.
		/// </summary>
		private static GeneratorSpecOptions BuildOptions()
		{
			var table = new AnnotationTableDefinition { IncludeHeader = true, Header = "Annotations", OnlyWidgetsWithFootnotes = true };
			foreach (var column in new[] { "Footnote", "Label", "Description", "Interactions" })
				table.Columns.Add(new SelectObject { TextValue = column, Selected = true });

			var options = new GeneratorSpecOptions
			{
				GenerateEntireDocument = true,
				GenerateAllMasters = true,
				IncludePagesSection = true,
				IncludePagesSectionHeader = true,
				IncludeSitemapList = true,
				IncludeSitemapHeader = true,
				IncludeMastersSection = true,
				IncludeMastersSectionHeader = true,
				IncludeMasterList = true,
				IncludeMasterListHeader = true,
				IncludeMasterUsageReport = true,
				IncludeMasterUsageHeader = true,
				IncludeMasterUsagePagesHeader = true,
				IncludePageInteractions = true,
				IncludePageInteractionsHeader = true,
				IncludeUsedMasters = true,
				IncludeUsedMastersHeader = true,
				ShowNoteNames = true,
				IncludeDynamicPanelsAndRepeaters = true,
				IncludeScreenshotSectionHeader = true,
				ShowFootnotesOnScreenshot = true,
				IncludeSubMenus = true,
				ShowBorderOnScreenshot = true
			};
			// The pair links the content type to its settings; the table definition travels as the
			// pair's value.
			options.ContentTypeOrder.Add(new AxPair<ContentType, object>(ContentType.AnnotationTable, table));
			return options;
		}

		/// <summary>
		/// Rebuilds a comparable prototype in the PersistableDocument model for the CSV reports.
		/// Packages are linked here by PackageId values instead of object references, and
		/// annotations point at their objects by UniqueIdentifier.
		/// </summary>
		private static CsvAnnotationReportGeneratorConfiguration BuildReportConfiguration(string basePath)
		{
			var document = new PersistableDocument();

			var header = new MasterPackageInfo { PackageName = "Header" };
			var headerFragment = new PageFragment(header);
			var logo = headerFragment.DiagramObjects.Add(new DiagramObject { Name = "Logo", X = 10, Y = 10, Width = 120, Height = 40 });
			AnnotateObject(headerFragment.Diagram, logo, "Shows the company logo.");
			// Slider is a custom-widget master registered with a null fragment and listed only in
			// MasterTree.
			var slider = new MasterPackageInfo { PackageName = "Slider", Mode = MasterMode.CustomWidget };

			var login = new PackageInfo { PackageName = "Login" };
			// Login refers to the Header master by id; no master-instance object is placed on its
			// diagram.
			login.ReferencedPackageIds.Add(header.PackageId);
			var loginPage = new Page(login);
			loginPage.Annotation.SetPropertyValue("Default", "The user signs in here.");
			loginPage.IxMap.Add("OnPageLoad", "Set focus on User name");
			var user = loginPage.DiagramObjects.Add(new DiagramObject { Name = "User name", Text = "user@example.com", ToolTip = "Your e-mail address", X = 40, Y = 90, Width = 200, Height = 28 });
			AnnotateObject(loginPage.Diagram, user, "Required. An e-mail address.");
			var country = loginPage.DiagramObjects.Add(new ListObject { Name = "Country", X = 40, Y = 130, Width = 200, Height = 24, Options = { "France", "Germany", "Italy" }, SelectedIndices = { 1 } });
			AnnotateObject(loginPage.Diagram, country, "Defaults to the browser's country.");
			var button = loginPage.DiagramObjects.Add(new DiagramObject { Name = "Sign in", Text = "Sign in", X = 40, Y = 170, Width = 100, Height = 30 });
			button.IxMap.Add("OnClick", "Open Home");
			// AnnotateObject sets no footnote, and AnnotationTree.GetFootnote numbers annotations
			// by position, so User name, Country and Sign in get 1, 2 and 3.
			AnnotateObject(loginPage.Diagram, button, "Signs the user in, then opens Home.");

			var home = new PackageInfo { PackageName = "Home" };
			var homePage = new Page(home);
			var panel = homePage.DiagramObjects.Add(new DynamicPanel { Name = "Offers", X = 20, Y = 80, Width = 300, Height = 150 });
			var state = new PanelDiagram(panel, "Spring sale");
			panel.PanelDiagrams.Add(state);
			var banner = state.DiagramObjects.Add(new DiagramObject { Name = "Banner", Text = "Spring sale, 20% off", X = 10, Y = 10, Width = 260, Height = 110 });
			// The banner lives inside the panel state, but its annotation is added to the page
			// diagram.
			AnnotateObject(homePage.Diagram, banner, "Links to the sale.");

			document.AddPackage(header, headerFragment);
			document.AddPackage(slider, null);
			document.AddPackage(login, loginPage);
			document.AddPackage(home, homePage);
			// The page tree has a single node with no PackageId, holding both pages as its
			// children.
			document.PageTree.Add(new DocumentTreeNode { ChildNodes = { new DocumentTreeNode { PackageId = login.PackageId }, new DocumentTreeNode { PackageId = home.PackageId } } });
			document.MasterTree.Add(new DocumentTreeNode { PackageId = header.PackageId });
			document.MasterTree.Add(new DocumentTreeNode { PackageId = slider.PackageId });

			var configuration = new CsvAnnotationReportGeneratorConfiguration
			{
				CurrentDocument = document,
				GenerateAllPages = true,
				GenerateAllMasters = true,
				IncludeCustomWidgetMasters = true,
				GeneratePageReport = true,
				PageReportPath = basePath + "-pages.csv",
				GenerateObjectReport = true,
				ObjectReportPath = basePath + "-objects.csv"
			};
			// Column names for the page report; every one starts selected.
			foreach (var column in new[] { "Page/Component number", "Page/Component", "Page/Component name", "Component behavior", "Interactions", "Default" })
				configuration.NotesPropertyNameSelectObjects.Add(new SelectObject { TextValue = column, Selected = true });
			// Most of these names are keys in SpecGenConstant. Description is not, so
			// GetEnumFromFriendlyName returns None for it; it matches the property name that
			// AnnotateObject sets.
			foreach (var column in new[] { "Page/Component name", "Footnote number", "Name", "Label", "Interactions", "Tooltip", "List options", "Location and size", "Description" })
				configuration.AnnotationPropertyNameSelectObjects.Add(new SelectObject { TextValue = column, Selected = true });
			return configuration;
		}

		/// <summary>
		/// The owner is linked by its UniqueIdentifier Guid, and the annotation's footnote comes
		/// from its position in this diagram's Annotations list.
		/// </summary>
		private static void AnnotateObject(Diagram diagram, DiagramObject owner, string description)
		{
			var annotation = new Annotation { OwnerId = owner.UniqueIdentifier };
			annotation.SetPropertyValue("Description", description);
			diagram.Annotations.Add(annotation);
		}
	}
}
