using System;
using System.IO;
using Quaratia.DocumentAPI;
using Quaratia.DocumentAPI.Widgets;
using Quaratia.DocumentModel.SpecGen;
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
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: SpecExample TEMPLATE.docx OUTPUT.docx");
				return 1;
			}

			FileOperations.InitTempPath();
			try
			{
				var spec = new SpecGenerator
				{
					RPDocument = BuildPrototype(),
					Options = BuildOptions(),
					DocProps = new DocumentProperties { Width = 12240, Height = 15840, LeftMargin = 1440, RightMargin = 1440, TopMargin = 1440, BottomMargin = 1440 }
				};
				spec.StatusUpdated += (sender, e) => Console.WriteLine($"{spec.PercentCompleted,5:0}% {spec.StatusMessage}");
				spec.Start();
				while (!spec.IsCompleted)
					spec.Continue();

				var generator = new DocxGenerator
				{
					InputDocumentPath = args[0],
					OutputDocumentPath = Path.GetFullPath(args[1]),
					Document = spec.Specification,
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

		private static RPDocument BuildPrototype()
		{
			var document = new RPDocument();

			var header = new RPMaster("Header");
			var logo = header.Diagram.Add(new RPShape { Name = "Logo", Rectangle = new RPRectangle(10, 10, 120, 40) });
			Annotate(header.Diagram, logo, "1", "Shows the company logo.");
			header.Diagram.Add(new RPTextWidget { Name = "Title", Text = "Quaratia Shop", Rectangle = new RPRectangle(150, 20, 200, 24) });

			var login = new RPPage("Login");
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
			foreach (var stateName in new[] { "Spring sale", "Summer sale" })
			{
				var state = new RPPanelDiagram(panel, stateName);
				var banner = state.Add(new RPShape { Name = stateName + " banner", Rectangle = new RPRectangle(10, 10, 260, 110) });
				Annotate(state, banner, "1", "The " + stateName.ToLower() + " banner.");
				panel.PanelStates.Add(state);
			}

			document.Packages.AddRange(new RPDiagramPackage[] { header, login, home });
			var folder = new RPTreeMapNode(RPTreeMapNodeType.Folder, "Shop");
			folder.ChildNodes.Add(new RPTreeMapNode(RPTreeMapNodeType.Page, login.PackageHandle));
			folder.ChildNodes.Add(new RPTreeMapNode(RPTreeMapNodeType.Page, home.PackageHandle));
			document.Sitemap.RootNodes.Add(folder);
			document.Mastermap.RootNodes.Add(new RPTreeMapNode(RPTreeMapNodeType.Page, header.PackageHandle));
			return document;
		}

		private static void Annotate(RPDiagram diagram, RPWidget widget, string footnote, string description)
		{
			var annotation = new RPAnnotation { Owner = widget, Footnote = footnote };
			annotation.SetPropertyValue("Description", description);
			diagram.Annotations.Add(annotation);
		}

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
				ShowBorderOnScreenshot = true
			};
			options.ContentTypeOrder.Add(new AxPair<ContentType, object>(ContentType.AnnotationTable, table));
			return options;
		}
	}
}
