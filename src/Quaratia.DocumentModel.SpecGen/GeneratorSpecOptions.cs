/*
 * Holds the choices that drive spec generation: which pages and masters to include, section and
 * heading titles, the order of per-page content blocks, screenshot and footnote presentation, and
 * the headings for annotation table fields. The boolean options start false. The header strings
 * start as fixed English titles. Nothing here checks the values or how they relate to each other.
 */
using System;
using System.Collections.Generic;
using Quaratia.Linq.Collections;

namespace Quaratia.DocumentModel.SpecGen
{
	public class GeneratorSpecOptions
	{
		/// <summary>
		/// Pages and masters are each chosen by a flag plus an explicit id list. Both lists start
		/// empty.
		/// </summary>
		public bool GenerateEntireDocument { get; set; }
		public List<Guid> PageIdsToGenerate { get; } = new List<Guid>();
		public bool GenerateAllMasters { get; set; }
		public List<Guid> MasterIdsToGenerate { get; } = new List<Guid>();
		public bool OnlyGenerateUsedMasters { get; set; }
		public bool ExcludeCustomWidgets { get; set; }

		/// <summary>
		/// Default order of per-page content: notes first, then page interactions, master usage,
		/// master list and screenshot. Only the Notes entry carries a second value, a PropertyName
		/// named "Default"; the others carry null. AnnotationTable and ColumnBreak are not in the
		/// default order.
		/// </summary>
		public List<AxPair<ContentType, object>> ContentTypeOrder { get; } = new List<AxPair<ContentType, object>>
		{
			new AxPair<ContentType, object>(ContentType.Notes, new PropertyName { Name = "Default" }),
			new AxPair<ContentType, object>(ContentType.PageInteraction, null),
			new AxPair<ContentType, object>(ContentType.MasterUsage, null),
			new AxPair<ContentType, object>(ContentType.MasterList, null),
			new AxPair<ContentType, object>(ContentType.Screenshot, null),
		};

		/// <summary>
		/// Pages section settings. Each header string has a matching Include flag next to it.
		/// </summary>
		public bool IncludePagesSection { get; set; }
		public bool IncludePagesSectionHeader { get; set; }
		public string PagesSectionHeader { get; set; } = "Pages";
		public bool IncludeSitemapList { get; set; }
		public bool IncludeSitemapHeader { get; set; }
		public string SitemapHeader { get; set; } = "Page Tree";

		/// <summary>
		/// Master settings use the same pattern of a flag plus header text. The default header
		/// texts call masters "Components".
		/// </summary>
		public bool IncludeMastersSection { get; set; }
		public bool IncludeMastersSectionHeader { get; set; }
		public string MastersSectionHeader { get; set; } = "Components";
		public bool IncludeMasterList { get; set; }
		public bool IncludeMasterListHeader { get; set; }
		public string MasterListHeader { get; set; } = "Component List";
		public bool OnlyListGeneratedMasters { get; set; }
		public bool IncludeMasterUsageReport { get; set; }
		public bool IncludeMasterUsageHeader { get; set; }
		public string MasterUsageHeader { get; set; } = "Component Usage";
		public bool IncludeMasterUsagePagesHeader { get; set; }
		public string MasterUsagePagesHeader { get; set; } = "Pages";
		public bool IncludeMasterUsageMastersHeader { get; set; }
		public string MasterUsageMastersHeader { get; set; } = "Components";
		public bool IncludeUsedMasters { get; set; }
		public bool IncludeUsedMastersHeader { get; set; }
		public string UsedMastersHeader { get; set; } = "Components Used";
		public bool CollapseMastersIntoPagesSection { get; set; }
		public bool FirstMasterUseInPagesSection { get; set; }
		public bool ExcludeMasterNotesInPagesSection { get; set; }

		public bool ShowNoteNames { get; set; }
		public bool NoteNamesUseBasicHeading { get; set; }
		public bool IncludePageInteractions { get; set; }
		public bool IncludePageInteractionsHeader { get; set; }
		public bool PageInteractionsUseBasicHeading { get; set; }
		public string PageInteractionsHeader { get; set; } = "Page Interactions";
		public bool IncludeDynamicPanelsAndRepeaters { get; set; }
		public bool IncludeSubMenus { get; set; }
		public bool IncludeExpandedTrees { get; set; }
		public bool LoadInlineFrameDefaults { get; set; }
		public bool CheckForPanelInteractions { get; set; }

		/// <summary>
		/// Screenshot settings. The ratio properties below start at 1.0, and LeftColumnWidthPercent
		/// starts at 0.5.
		/// </summary>
		public bool IncludeScreenshotSectionHeader { get; set; }
		public string ScreenshotSectionHeader { get; set; } = "Screenshot";
		public bool ShowFootnotesOnScreenshot { get; set; }
		public bool ExcludeFootnotesNotInTables { get; set; }
		public bool LockFootnoteAspectRatio { get; set; }
		public bool ShowBorderOnScreenshot { get; set; }
		public bool AllowScreenshotsToBreak { get; set; }
		public bool DisableSketchOptions { get; set; }
		public double MaxImageWidthPercent { get; set; } = 1.0;
		public double MaxImageHeightPercent { get; set; } = 1.0;
		public bool TwoColumnLayout { get; set; }
		public double LeftColumnWidthPercent { get; set; } = 0.5;

		/// <summary>
		/// These default headings match the friendly names in AnnotationTableSpecialFieldFunctions,
		/// including "Footnote" and "Tooltip". Changing a heading here does not change lookup by
		/// friendly name.
		/// </summary>
		public string LabelFieldHeading { get; set; } = "Label";
		public string FootnoteFieldHeading { get; set; } = "Footnote";
		public string InteractionFieldHeading { get; set; } = "Interactions";
		public string ToolTipHeading { get; set; } = "Tooltip";
		public string TextHeading { get; set; } = "Text";
		public string ListOptionsHeading { get; set; } = "List Options";
		public string LocationAndSizeHeading { get; set; } = "Location and Size";
	}
}
