/*
 * Builds a formatted specification Document from an RPDocument one step at a time, so a caller can
 * show progress between steps. Start resets the counters, writes the pages-section header and
 * sitemap, and counts the work to do. Each Continue call then generates one page, and after the
 * pages one master, with an optional masters heading and master list placed before the first
 * master. The last call hands the collected sections to Specification; Generate simply loops
 * Continue until it is done or cancelled. Each page becomes a heading followed by content in the
 * order set by Options.ContentTypeOrder, all appended to the shared _CurSection, which is pushed
 * onto _Sections whenever a new section starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Quaratia.DocumentAPI;
using Quaratia.DocumentModel;
using Quaratia.DocumentModel.SpecGen;
using Quaratia.Platform;
using Quaratia.Utils;
using Quaratia.DocumentAPI.Widgets;
using Quaratia.Platform.Drawing;
using Quaratia.Platform.ObjectPersistanceContext;
using Quaratia.Platform.ObjectPersistanceContext.Annotations;
using Quaratia.Document;
using Quaratia.DocumentAPI.Utils;
using Quaratia.Generators.FormattedDocument.Generators.DocxGenerator;
using Quaratia.Generators.Utils;
using Quaratia.Linq;
using Quaratia.Linq.Collections;
using Quaratia.Event;
using Quaratia.International;

namespace Quaratia.Generators.FormattedDocument.Generators 
{
	/// <summary>
	/// Implements IOperation as a resumable generator: the fields below carry the iteration state
	/// from one Continue call to the next, so Start must run before Generate or Continue.
	/// </summary>
	public class SpecGenerator : IOperation
	{
		private List<Section> _PagesSections = new List<Section>(0);
		private List<Section> _MasterSections = new List<Section>(0);
		/// <summary>
		/// Finished sections in document order; it becomes Specification.Sections when generation
		/// ends or is cancelled.
		/// </summary>
		private readonly List<Section> _Sections = new List<Section>(0); 		    	
		/// <summary>
		/// Section that receives every AddToCurSec call; the CurSection setter moves it into
		/// _Sections before replacing it, while two-column layout swaps it directly.
		/// </summary>
		private Section _CurSection = new Section();
		private DirectoryInfo _TempImageDirectory;

// ReSharper disable InconsistentNaming
		private readonly AxColor TABLE_TITLES_FILL_COLOR = AxColor.LightGray; 
		private readonly AxColor TABLE_BORDER_COLOR = AxColor.Black;
// ReSharper restore InconsistentNaming

		private const int TABLE_BORDER_WIDTH = 4;
		private const bool TABLE_TITLES_BOLD = true;
		private const string IMG_LABEL = "quaratiaTmp";
		private const short A_CHARCODE = 65;
		private const short ZERO_CHARCODE = 48;

		/// <summary>
		/// Running counter used by GenerateImageFileName, so every image written by this instance
		/// gets a distinct file name.
		/// </summary>
		private int _ExternalFileCount;
		/// <summary>
		/// Number of steps expected: selected pages, selected masters, plus one each for the
		/// sitemap and master list when they are included.
		/// </summary>
		private int _TotalPages;
		/// <summary>
		/// Steps done so far; it feeds PercentCompleted and StatusMessage and is compared to
		/// _TotalPages to report completion.
		/// </summary>
		private int _CurrentPageNumber;
		/// <summary>
		/// Column count of the layout being written; it is 2 only while GeneratePageElements builds
		/// a two-column page, and it changes image scaling, slicing and table widths.
		/// </summary>
		private int _NumCols = 1;
		/// <summary>
		/// Positioned on the next page to generate; it is null when no pages remain or none were
		/// selected, which makes Continue move on to masters.
		/// </summary>
		private IEnumerator<RPPackageHandle> _PagesToGenerate;
		/// <summary>
		/// Not advanced during setup; the masters branch of Continue calls MoveNext before reading
		/// Current.
		/// </summary>
		private IEnumerator<RPPackageHandle> _MastersToGenerate;
		/// <summary>
		/// Masters selected for generation, kept so GenerateMastersIntro can build the master list
		/// from them.
		/// </summary>
		private IEnumerable<RPPackageHandle> _Masters;
		/// <summary>
		/// Guards the masters heading and list so they are written once, from whichever branch of
		/// Continue reaches masters first.
		/// </summary>
		private bool _MasterIntroDone;
		/// <summary>
		/// Package of the page being generated; GenerateScreenshot falls back to it for panel and
		/// repeater diagrams.
		/// </summary>
		private RPDiagramPackage _CurrentPackage;


		/// <summary>
		/// Masters whose content was already expanded on an earlier page; it is passed to widget
		/// flattening, annotation collection and interaction evaluation so later pages can skip
		/// them when only the first use is wanted.
		/// </summary>
		private readonly AxSet<RPPackageHandle> _MastersAlreadyGeneratedOnPages = 
			new AxSet<RPPackageHandle>();

		#region Interface

		public bool CancelRequested { get; set; }

		public DocumentProperties DocProps { get; set; } = new DocumentProperties();

		public SpecGenerator()
		{
			// Directory.CreateDirectory returns the existing folder when tmpImgs is already there,
			// so building several generators in one run does not fail.
			_TempImageDirectory = Directory.CreateDirectory(FileOperations.RunningInstanceTempPath + "tmpImgs");
		}

		public string CurrentPageName { get; private set; }

		public Document Specification { get; set; }

		/// <summary>
		/// Raised after each step so listeners can read PercentCompleted and StatusMessage.
		/// </summary>
		private readonly AxWeakEvent _StatusUpdated = new AxWeakEvent();

		public event EventHandler StatusUpdated {
			add {_StatusUpdated.Add(value);}
			remove {_StatusUpdated.Remove(value);}
		}

		/// <summary>
		/// One hundred times the proportion of pages that have been generated.
		/// </summary>
		public double PercentCompleted
		{
			get
			{
				// Example: 3 of 12 steps gives 100 × 3 / 12 = 25. Before Start both counts are 0,
				// giving 0/0 = NaN, which is reported as 0.
				double pct = 100d * _CurrentPageNumber / _TotalPages;
				if (double.IsNaN(pct) || double.IsNegativeInfinity(pct)) return 0;
				// A non-zero count over a zero total gives positive infinity and is reported as
				// fully complete.
				if (double.IsPositiveInfinity(pct)) return 100;
				return pct;
			}
		}

		public string StatusMessage
		{
			get
			{
				// Three states are reported: no step done, all steps done, or a progress line such
				// as "Generating Home.. (3 of 12)". Each fragment goes through Local.GetString
				// separately, and CurrentPageName is the page finished most recently.
				return _CurrentPageNumber==0?
					Local.GetString("Starting specification generation.."):
					(_CurrentPageNumber==_TotalPages?
						Local.GetString("Specification generation completed."):
						Local.GetString("Generating ") + CurrentPageName +
						Local.GetString(".. (") + _CurrentPageNumber + Local.GetString(" of ") +
						_TotalPages + Local.GetString(")")
					);
			}
		}

		/// <summary>
		/// Whether or not generation is completed.
		/// </summary>
		public bool IsCompleted { get; private set; }

		/// <summary>
		/// Options given from GUI
		/// </summary>
		public GeneratorSpecOptions Options { get; set; }

		public RPDocument RPDocument { get; set; }

		private Section CurSection
		{
			get { return _CurSection; }
			// Assigning a new section first files the current one into _Sections, so content
			// already written keeps its place in the document order.
			set
			{
				_Sections.Add(_CurSection);
				_CurSection = value;
			}
		}

		/// <summary>
		/// Begin to generate this specification.
		/// </summary>
		/// <returns></returns>
		public bool Start()
		{
			// A fresh Document and zeroed counters; the page and master setup below add to
			// _TotalPages, and the sitemap counts as one completed step immediately.
			Specification = new Document();
			_TotalPages = 0;
			_CurrentPageNumber = 0;
			IsCompleted = false;

			// The pages part is prepared before the masters part, so pages always come first in
			// the output.
			if (Options.IncludePagesSection)
			{
				SetupPageSectionGeneration();
				_StatusUpdated.Invoke(this, EventArgs.Empty);
			}

			if (Options.IncludeMastersSection)
			{
				SetupMasterSectionGeneration();
				_StatusUpdated.Invoke(this, EventArgs.Empty);
			}

			return true;
		}


		/// <summary>
		/// Generate until generation is completed. 
		/// </summary>
		/// <returns>Whether or not the document was generated successfully</returns>
		public bool Generate()
		{
			// Generate doc from each page
			while (!IsCompleted)
			{
				// Cancellation is checked before each step, so the page currently being generated
				// is always finished first; the sections collected so far are still handed to
				// Specification.
				if (CancelRequested)
				{
					IsCompleted = true;
					_StatusUpdated.Invoke(this, EventArgs.Empty);
					Specification.Sections = _Sections;
					return false;
				}
				// Each call generates one page or master, or finishes the document when nothing
				// remains.
				Continue();
			}

			return true;
		}

		/// <summary>
		/// Generates a single page of a specification.
		/// </summary>
		public void Continue()
		{
			// Passed to GeneratePage as the heading level: 0 normally, 1 when a section header
			// sits above, so page headings nest one level under it.
			int headingSectionOffset;

			// Setup has already called MoveNext, so Current is valid whenever this enumerator is
			// non-null.
			if (_PagesToGenerate != null) //PageSection is being Generated
			{
				headingSectionOffset = 0;
				if (Options.IncludePagesSectionHeader)
				{
					headingSectionOffset++;
				}

				// Each page is generated inside its own pool scope, which is disposed as soon as
				// the page is done.
				using (AxPlatform.Services.TrapAutoreleasePool(Quaratia.GarbageCollection.GCLevel.Medium))
				{
					GeneratePage(_PagesToGenerate.Current, headingSectionOffset);
				}
				_CurrentPageNumber++;
				// Set after the page is generated, so the status line names the page that was just
				// finished.
				CurrentPageName = RPDocument.GetPackageInfo(_PagesToGenerate.Current).PackageName;
				_StatusUpdated.Invoke(this, EventArgs.Empty);

				//Move to next package
				if (!_PagesToGenerate.MoveNext())
				{
					if (Options.IncludeMastersSection)
					{
						// The intro is written here only when masters were actually selected;
						// otherwise the masters branch later completes the document without one.
						if (!_MasterIntroDone && _MastersToGenerate != null)
						{
							AddToCurSec(DocumentFunctions.CreatePageBreak());
							GenerateMastersIntro();
							_MasterIntroDone = true;
						}
					}
					// Clearing the enumerator routes every later Continue call to the masters
					// branch.
					_PagesToGenerate = null;
				}
			}
			else //masters are being Generated
			{
				// MoveNext returns false when masters are exhausted, and the null check covers a
				// disabled or empty masters part; both cases fall through to completion.
				if (_MastersToGenerate != null && _MastersToGenerate.MoveNext())
				{
					headingSectionOffset = 0;

					if (Options.IncludeMastersSectionHeader)
					{
						headingSectionOffset++;
					}

					// Reached when there were no pages to generate, so the intro is written here
					// without the page break used in the pages branch.
					if (!_MasterIntroDone && Options.IncludeMastersSection)
					{
						GenerateMastersIntro();
						_MasterIntroDone = true;
					}

					using (AxPlatform.Services.TrapAutoreleasePool(Quaratia.GarbageCollection.GCLevel.Medium))
					{
						GeneratePage(_MastersToGenerate.Current, headingSectionOffset);
					}
					_CurrentPageNumber++;
					CurrentPageName = RPDocument.GetPackageInfo(_MastersToGenerate.Current).PackageName;
					_StatusUpdated.Invoke(this, EventArgs.Empty);
				}
				else if (!IsCompleted)
				{
					// The still-open current section is filed last so the final content is kept;
					// the !IsCompleted test stops extra calls from filing it again.
					IsCompleted = true;
					_Sections.Add(CurSection);
					Specification.Sections = _Sections;
					_StatusUpdated.Invoke(this, EventArgs.Empty);
				}
			}
		}

		private void SetupPageSectionGeneration()
		{
			// Ids come in sitemap depth-first order; the sequence is read twice, once by Count and
			// once by GetEnumerator.
			IEnumerable<RPPackageHandle> pageIds = GetPageIdsToGenerate(RPDocument);
			int count = pageIds.Count();

			_TotalPages += count;

			// The header is written if there is anything to put under it; a sitemap-only pages
			// part still gets it.
			if (count > 0 || Options.IncludeSitemapList)
			{
				int headingLevel = 0;

				if (Options.IncludePagesSectionHeader)
				{
					// The section header takes level 0 and pushes the sitemap heading one level
					// deeper.
					AddToCurSec(DocumentFunctions.CreateHeading(Options.PagesSectionHeader, headingLevel));
					headingLevel++;
				}

				if (count > 0)
				{
					_PagesToGenerate = pageIds.GetEnumerator();
					// Pre-advance so Continue can read Current directly on its first call.
					_PagesToGenerate.MoveNext();
				}
				else
				{
					_PagesToGenerate = null;
				}

				if (Options.IncludeSitemapList)
				{
					// The sitemap is written during Start and counted as both a finished and an
					// expected step. Example: 5 pages plus the sitemap give _TotalPages = 6 and
					// _CurrentPageNumber = 1.
					GenerateSitemap(RPDocument, headingLevel);
					_CurrentPageNumber++;
					_TotalPages++;
					CurrentPageName = Local.GetString("Pages sitemap");
				}
			}
		}

		private void SetupMasterSectionGeneration()
		{
			IEnumerable<RPPackageHandle> masterIds = GetMasterIdsToGenerate(RPDocument);
			int count = masterIds.Count();

			_TotalPages += count;

			// With no masters selected the enumerator stays null and Continue skips straight to
			// completion.
			if (count > 0)
			{
				_MastersToGenerate = masterIds.GetEnumerator();
				_Masters = masterIds;

				if (Options.IncludeMasterList)
				{
					// The master list is counted now but written later in GenerateMastersIntro,
					// which then advances _CurrentPageNumber for it.
					_TotalPages += 1;
				}
			}
		}

		private void GenerateMastersIntro()
		{
			// Level 0 for the masters header, so the master list heading sits one level below it
			// when both are present.
			int headingLevel = 0;

			if (Options.IncludeMastersSectionHeader)
			{
				AddToCurSec(DocumentFunctions.CreateHeading(Options.MastersSectionHeader, headingLevel));
				headingLevel++;
			}

			if (Options.IncludeMasterList)
			{
				GenerateMastersList(RPDocument, _Masters, headingLevel);
				_CurrentPageNumber++;
				CurrentPageName = Local.GetString("Components sitemap");
			}
		}

		/// <summary>
		/// Writes the optional sitemap heading, then the whole sitemap as a single paragraph of
		/// indented lines.
		/// </summary>
		protected virtual void GenerateSitemap(RPDocument doc, int headingLevel)
		{
			if (Options.IncludeSitemapHeader)
			{
				AddToCurSec(DocumentFunctions.CreateHeading(Options.SitemapHeader, headingLevel));
			}

			Paragraph p = new Paragraph();
			GenerateSitemapList(doc.Sitemap, p);

			AddToCurSec(p);
		}

		private void GenerateSitemapList(RPTreeMap tm, Paragraph p)
		{
			// Only the first root node omits the leading line break, so lines are separated but
			// the paragraph does not start with a break.
			bool isFirst = true;
			foreach (RPTreeMapNode node in tm.RootNodes)
			{
				GenerateSitemapListHelper(node, 0, p, isFirst);
				isFirst = false;
			}
		}

		/// <summary>
		/// Writes one sitemap line per node in pre-order: pages show their package name and folders
		/// their own name, each indented with one tab per depth level, then the children follow one
		/// level deeper.
		/// </summary>
		private void GenerateSitemapListHelper(RPTreeMapNode node, int depth, Paragraph p, bool isFirst)
		{
			if (!isFirst)
				p.AddInlineElement(new LineBreak());

			// A node that is neither a page nor a folder still gets an empty indented line.
			String label = "";

			if (node.NodeType == RPTreeMapNodeType.Page)
			{
				label = RPDocument.GetPackageInfo((RPPackageHandle) node.NodeValue).PackageName;
			}
			else if (node.NodeType == RPTreeMapNodeType.Folder)
			{
				label = (String) node.NodeValue;
			}
			AddTabs(p,depth);
			p.AddInlineElement(new Run(label));

			depth++;
			foreach (RPTreeMapNode childNode in node.ChildNodes)
			{
				GenerateSitemapListHelper(childNode, depth, p, false);
			}

		}

		private List GenerateSitemapNumberedList(RPTreeMap tm)
		{
			List siteNumberedList = new List() {ListStyle = ListStyle.Numbered};
			foreach (var node in tm.RootNodes)
			{
				GenerateSitemapNumberedListHelper(node, siteNumberedList, 0);
			}

			return siteNumberedList;
		}

		private void GenerateSitemapNumberedListHelper(RPTreeMapNode node, List siteNumberedList, int depth)
		{
			if (node.NodeType == RPTreeMapNodeType.Page)
			{
				string pageLabel = RPDocument.GetPackageInfo((RPPackageHandle)node.NodeValue).PackageName;
				siteNumberedList.Add(DocumentFunctions.CreateIndentedListParagraph(pageLabel, depth));
			}

			depth++;
			foreach (var child in node.ChildNodes)
			{
				GenerateSitemapNumberedListHelper(child, siteNumberedList, depth);
			}
		}

		/// <summary>
		/// Adds a page-break heading with the package name at the given level, then generates the
		/// page's content one level deeper.
		/// </summary>
		private void GeneratePage(RPPackageHandle pageId, int headingLevel)
		{
			AddToCurSec(DocumentFunctions.CreatePgBrkHeading(RPDocument.GetPackageInfo(pageId).PackageName, headingLevel));
			headingLevel++;

			// Packages that are not diagram packages get only the heading.
			var package = RPDocument.LoadPackage(pageId) as RPDiagramPackage;
			if (package != null)
			{
				// Interaction evaluation set up by TrapEval stays in effect while the content is
				// generated; the package is disposed afterwards.
				using (TrapEval(package))
					GeneratePageElements(package, package.Diagram, headingLevel);

				package.Dispose();
			}
		}

		/// <summary>
		/// Sets up interaction evaluation for a page, and first for the pages shown in its inline
		/// frames. iFramesHit holds the pages on the current chain of frames, so a page that frames
		/// itself, directly or indirectly, is not entered again.
		/// </summary>
		private IDisposable TrapEval(RPDiagramPackage page, List<Guid> iFramesHit = null)
		{
			if (iFramesHit == null)
				iFramesHit = new List<Guid>();

			var trappers = new List<IDisposable>();

			// A page already on the chain yields null; using(null) is allowed in C#, so callers
			// need no check.
			if (iFramesHit.Contains(page.ObjectHandle.Value))
				return null;
			iFramesHit.Add(page.ObjectHandle.Value);

			if (Options.LoadInlineFrameDefaults)
				LoadInlineDefaults(page, iFramesHit, trappers);

			// With interaction checking turned off no evaluation scope is created and null is
			// returned.
			if (!Options.CheckForPanelInteractions)
				return null;

			return RPIxEvaluator.Create(true).TrapEval(page, trappers, _MastersAlreadyGeneratedOnPages);
		}

		/// <summary>
		/// For every inline frame whose target is a page, loads that page, lets a frame targeting
		/// an RPPage render it, and sets up that page's own evaluation.
		/// </summary>
		private void LoadInlineDefaults(RPDiagramPackage page, List<Guid> iFramesHit, List<IDisposable> trappers)
		{
			foreach (var widget in page.Diagram.Widgets.FlattenWidgets(false, true, true, true, true, new AxSet<RPPackageHandle>(_MastersAlreadyGeneratedOnPages)).OfType<RPInlineFrame>())
			{
				var target = widget.Target;
				if (target == null || target.TargetType != RPTargetType.Page) continue;
				var inlinePage = RPDocument.LoadPackage(new RPPackageHandle(target.TargetPageHandle.Value)) as RPDiagramPackage;

				if (inlinePage == null) continue;

				var rpPage = inlinePage as RPPage;
				if (rpPage != null)
					widget.PageForRender = rpPage;

				// Each frame gets its own copy of the chain, so sibling frames may show the same
				// page while a frame still cannot re-enter a page above it.
				trappers.Add(TrapEval(inlinePage, new List<Guid>(iFramesHit)));
			}
		}

		/// <summary>
		/// Writes one diagram's content in the order of Options.ContentTypeOrder. dp is null for
		/// dynamic panel states and repeaters, which skips notes, interactions and master usage and
		/// lists used masters from the instances found instead.
		/// </summary>
		private void GeneratePageElements(RPDiagramPackage dp, RPDiagram diagram, int headingLevel)
		{
			if (dp != null)
				_CurrentPackage = dp;
			List<RPDropDownList> dropDowns;
			List<RPListbox> listBoxes;
			List<RPMenu> menus;
			List<RPDynamicPanel> dynamicPanels;
			List<RPRepeater> repeaters;
			List<RPMasterInstance> usedMasters;

			// Widgets are flattened with the master options, so master instances inside collapsed
			// masters are also found; the copied set keeps flattening from changing
			// _MastersAlreadyGeneratedOnPages.
			CategorizeWidgets(diagram.Widgets.FlattenWidgets(true, true, true,
				Options.CollapseMastersIntoPagesSection,
				Options.FirstMasterUseInPagesSection,
				new AxSet<RPPackageHandle>(_MastersAlreadyGeneratedOnPages)),
				out dropDowns, out listBoxes, out menus, out dynamicPanels, out repeaters, out usedMasters);

			Section tmpSection = new Section();
			Section postImageSection = new Section();
			// In two-column layout the current section is filed and content goes to tmpSection,
			// the left column, until a ColumnBreak entry switches to postImageSection, the right
			// column.
			if (Options.TwoColumnLayout)
			{
				_NumCols = 2;
				_Sections.Add(_CurSection);
				_CurSection = tmpSection;
			}

			// newMastersGenerated receives the masters expanded on this page; it is only merged
			// into the shared set once the page is finished, so every content type on the page
			// sees the same exclusions.
			List<DiagramAnnotations> anns = GetAnnotationInfo(diagram, out var newMastersGenerated);

			// Tables are computed once, before the loop, so screenshot footnote filtering and the
			// tables themselves use the same rows.
			Dictionary<AnnotationTableDefinition, Pair<List<String>, List<List<object>>>> annTablesWithCols =
				PrepareAnnotationTables(anns);

			bool skipNextParagraph = false;
			foreach (var content in Options.ContentTypeOrder.Cast<AxPair<ContentType, object>>())
			{
				switch (content.First)
				{
					case ContentType.Notes:
						if (dp != null)
						GenerateNote(content.Second as PropertyName, dp, usedMasters,
							headingLevel);
						break;
					case ContentType.PageInteraction:
						if (dp != null)
						GeneratePageInteraction(dp, usedMasters, headingLevel);
						break;
					case ContentType.MasterUsage:
						if (dp != null)
							GenerateMasterUsageReport(dp.PackageInfo as RPMasterPackageInfo, headingLevel);
						break;
					case ContentType.Screenshot:
						// When footnotes must appear in a table, the footnote values of every
						// table on this page are gathered first and passed down to the drawing
						// code.
						var tableFootnotes = Options.ExcludeFootnotesNotInTables ? GetFootnotesInTables(annTablesWithCols) : null;
						GenerateScreenshotSection(diagram, anns, tableFootnotes, headingLevel);
						break;
					case ContentType.AnnotationTable:
						AnnotationTableDefinition table = (AnnotationTableDefinition) content.Second;

						// When a header-less annotation table directly follows the column break, a
						// hidden paragraph is placed first in the right-column section, so that
						// section begins with a paragraph rather than the table.
						if (skipNextParagraph && !table.IncludeHeader)
						{
							var paragraph = new Paragraph() {Type = ParagraphType.Hidden};
							AddToCurSec(paragraph);
						}

						// Each AnnotationTable entry in the order is a key of annTablesWithCols,
						// since PrepareAnnotationTables builds the dictionary from the same order.
						var colAndValues = annTablesWithCols[table];
						GenerateAnnotationTableSection(table, colAndValues.First, colAndValues.Second, headingLevel);
						break;
					case ContentType.MasterList:
						if (dp != null)
							GeneratePageMasterList(dp, headingLevel);
						else
							GeneratePanelMasterList(usedMasters, headingLevel);
						break;
					case ContentType.ColumnBreak:
						if (Options.TwoColumnLayout)
						{
							_CurSection = postImageSection;
						}
						break;
				}
				skipNextParagraph = content.First == ContentType.ColumnBreak;
			}

			// The right column's first paragraph receives the column break; then the left and
			// right content are merged into a new two-column section, which the CurSection
			// assignment files into _Sections before opening a fresh one-column section.
			if (Options.TwoColumnLayout)
			{
				//End two col section
				DocumentFunctions.insertIntoFirstParInSec(postImageSection, new ColumnBreak());
				_CurSection = new Section() {NumCols = 2, ColWidths = GetTwoColumnWidths()};
				_CurSection.AddFrom(tmpSection, false);
				_CurSection.AddFrom(postImageSection, false);
				CurSection = new Section();
				_NumCols = 1;
			}

			// Only now are this page's masters marked as done, so later pages can skip them when
			// only the first use is wanted.
			_MastersAlreadyGeneratedOnPages.Add(newMastersGenerated);

			// Only generate super headings when a dp is being handled
			if (dp != null)
			{
				GenerateSeperateDynamicPanelPages(dynamicPanels, headingLevel);
				GenerateSeperateRepeaterPages(repeaters, headingLevel);
			}
		}

		/// <summary>
		/// Splits the printable width, page width minus left and right margins, into two columns.
		/// LeftColumnWidthPercent is used as a fraction. Example: width 12240 with 1440 margins
		/// gives 9360; at 0.5 the left is 4680 and the right 9360 − 4680 − 720 = 3960.
		/// </summary>
		private List<int> GetTwoColumnWidths()
		{
			List<int> widths = new List<int>();
			double wpct = Options.LeftColumnWidthPercent;

			int pageWidth = DocProps.Width - DocProps.LeftMargin - DocProps.RightMargin;

			int leftColWidth = (int) (pageWidth * wpct);
			int rightColWidth = pageWidth - leftColWidth - 720;

			widths.Add(leftColWidth);
			widths.Add(rightColWidth);

			return widths;
		}

		/// <summary>
		/// Lists where a master is used: page names, then names of masters containing it, each list
		/// as one paragraph of line-separated names. Page packages have no RPMasterPackageInfo, so
		/// they return here.
		/// </summary>
		private void GenerateMasterUsageReport(RPMasterPackageInfo pkgInfo, int headingLevel)
		{
			if (pkgInfo == null || !Options.IncludeMasterUsageReport) return;

			var containingPages = RPDocument.PageNamesContainingMaster(pkgInfo.PackageHandle).ToList();
			var containingMasters = RPDocument.MasterNamesContainingMaster(pkgInfo.PackageHandle).ToList();

			if (containingPages.Count > 0 || containingMasters.Count > 0)
			{
				if (Options.IncludeMasterUsageHeader)
				{
					AddToCurSec(DocumentFunctions.CreateHeading(Options.MasterUsageHeader, headingLevel));
				}

				// Despite its name, isFirst turns true after the first name is written and is what
				// triggers the line break before each later name.
				bool isFirst = false;
				if (containingPages.Count > 0)
				{
					String usageHeader = Options.MasterUsagePagesHeader;
					if (Options.IncludeMasterUsagePagesHeader)
					{
						// The pages subheading always uses level 4, while the masters subheading
						// below depends on whether the usage header is shown.
						AddToCurSec(DocumentFunctions.CreateHeading(usageHeader, 4));
					}

					Paragraph p = new Paragraph();
					foreach (var name in containingPages)
					{
						if (isFirst)
						{
							p.AddInlineElement(new LineBreak());
						}
						p.AddInlineElement(new Run(name));
						isFirst = true;
					}
					AddToCurSec(p);
				}

				isFirst = false;
				if (containingMasters.Count > 0)
				{
					String usageHeader = Options.MasterUsageMastersHeader;
					if (Options.IncludeMasterUsageMastersHeader)
					{
						AddToCurSec(DocumentFunctions.CreateHeading(usageHeader,
							Options.IncludeMasterUsageHeader ? headingLevel + 2 : headingLevel));
					}

					Paragraph p = new Paragraph();
					foreach (var name in containingMasters)
					{
						if (isFirst)
						{
							p.AddInlineElement(new LineBreak());
						}
						p.AddInlineElement(new Run(name));
						isFirst = true;
					}
					AddToCurSec(p);
				}
			}
		}


		/// <summary>
		/// Gives each dynamic panel a heading (Unnamed when it has no name) and each of its states
		/// a subheading one level deeper, followed by that state's content.
		/// </summary>
		private void GenerateSeperateDynamicPanelPages(List<RPDynamicPanel> panelWidgets, int headingLevel)
		{
			if (!Options.IncludeDynamicPanelsAndRepeaters)
				return;

			foreach (RPDynamicPanel dp in panelWidgets)
			{
				// In two-column layout each panel, and every state after the first, starts on a
				// new page.
				if (Options.TwoColumnLayout)
				{
					AddToCurSec(DocumentFunctions.CreatePageBreak());
				}

				AddToCurSec(String.IsNullOrEmpty(dp.Name)
					? DocumentFunctions.CreateHeading(Local.GetString("Unnamed"), headingLevel)
					: DocumentFunctions.CreateHeading(dp.Name, headingLevel));

				bool isFirst = true;
				foreach (RPPanelDiagram panel in dp.PanelStates)
				{
					if (Options.TwoColumnLayout)
					{
						if (!isFirst)
						{
							AddToCurSec(DocumentFunctions.CreatePageBreak());
						}
					}

					isFirst = false;

					AddToCurSec(DocumentFunctions.CreateHeading(panel.DiagramName, headingLevel + 1));
					GeneratePanelStatePage(panel);
				}
			}
		}

		/// <summary>
		/// Gives each repeater a heading and then the content of its base diagram.
		/// </summary>
		private void GenerateSeperateRepeaterPages(List<RPRepeater> repeaterWidgets, int headingLevel)
		{
			if (!Options.IncludeDynamicPanelsAndRepeaters)
				return;

			foreach (RPRepeater repeater in repeaterWidgets)
			{
				if (Options.TwoColumnLayout)
				{
					AddToCurSec(DocumentFunctions.CreatePageBreak());
				}

				AddToCurSec(String.IsNullOrEmpty(repeater.Name)
					? DocumentFunctions.CreateHeading(Local.GetString("Unnamed"), headingLevel)
					: DocumentFunctions.CreateHeading(repeater.Name, headingLevel));

				GeneratePanelStatePage(repeater.BaseDiagram);
			}
		}

		/// <summary>
		/// Panel states and repeater diagrams are generated without a package and always at heading
		/// level 3.
		/// </summary>
		private void GeneratePanelStatePage(RPDiagram page)
		{
			GeneratePageElements(null, page, 3);
		}

		/// <summary>
		/// Collects the values of the Footnotes column from every table. The column is found by
		/// comparing each column name with the Footnotes friendly name; that column's index then
		/// picks the value in every row.
		/// </summary>
		private static List<String> GetFootnotesInTables(
			Dictionary<AnnotationTableDefinition, Pair<List<String>, List<List<object>>>> annTableToColAndValues)
		{
			List<string> footnotes = new List<string>();
			foreach (var value in annTableToColAndValues.Values)
			{
				int fieldCount = 0;
				foreach (string field in value.First)
				{
					if (field.Equals(AnnotationTableSpecialFieldFunctions.GetFriendlyName(AnnotationTableSpecialField.Footnotes)))
					{
						foreach (var row in value.Second)
						{
							footnotes.Add((string) row[fieldCount]);
						}
					}

					fieldCount++;
				}
			}

			return footnotes;
		}

		/// <summary>
		/// Adds the optional screenshot heading and the screenshot, but only when some diagram has
		/// an entry; since every widget gets at least a dummy, this skips only diagrams with no
		/// widgets and no annotations.
		/// </summary>
		private void GenerateScreenshotSection(RPDiagram page, List<DiagramAnnotations> anns, List<string> tableFootnotes,
			int headingLevel)
		{
			//No Annotatons on this page? This will result in an expanding of the annotations area if not forced here:
			if (!anns.Any(dAnns => dAnns.Any))
			{
				return;
			}

			if (Options.IncludeScreenshotSectionHeader)
			{
				AddToCurSec(DocumentFunctions.CreateHeading(Options.ScreenshotSectionHeader, headingLevel));
			}

			GenerateScreenshot(page, anns, tableFootnotes);
		}

		/// <summary>
		/// Renders the screenshot, once per group of adaptive views when the package has more than
		/// one view, then adds separate images for submenus and expanded trees.
		/// </summary>
		protected virtual void GenerateScreenshot(RPDiagram diagram, List<DiagramAnnotations> anns, List<string> tableFootnotes)
		{
			GroupAnns(anns, out var mainAnns, out var treeRelatedAnns, out var menuRelatedAnns);
			RPDiagramPackage dp = _CurrentPackage ?? diagram.Package as RPDiagramPackage;

			IEnumerable<RPAdaptiveView> views = dp.AdaptiveViewsWithDefault();
			if (views.Count() > 1)
			{
				// Panel and repeater diagrams ask the diagram itself whether a view changes it;
				// other diagrams ask the package.
				bool viewAffected = diagram is RPPanelDiagram || diagram is RPRepeatableDiagram; 
				Dictionary<RPAdaptiveView, int> groupNums = new Dictionary<RPAdaptiveView, int>();
				int groupCount = 0;
				foreach (RPAdaptiveView adaptiveView in views)
				{
					// The default view and each view with its own changes open a new group; every
					// other view joins its base view's group. Example: Default → 0, Tablet with
					// changes → 1, Phone based on Tablet without changes → 1.
					if (adaptiveView.Default || (!viewAffected && dp.IsViewAffectedFromParent(adaptiveView)) || 
					    (viewAffected && diagram.IsViewAffectedFromParent(adaptiveView)))
					{
						groupNums.Add(adaptiveView, groupCount);
						groupCount++;
					}
					else
					{
						// The base view must already be in groupNums, so views have to be listed
						// with each base before the views derived from it.
						groupNums.Add(adaptiveView, groupNums[adaptiveView.BaseView ?? dp.AdaptiveViewSetDefault()]);
					}
				}

				List<Guid> includedAdaptiveViews = dp.AdaptiveViewIdsWithDefault().ToList();
				//Loop through in the order of the views
				for (int i = 0; i < groupCount; i++)
				{
					// The label joins the names of the group's included views, for example
					// "Tablet, Phone", and the first of them is the view that is rendered.
					string labelName = "";
					RPAdaptiveView mainView = null;
					foreach (var currAdaptiveView in groupNums.Keys)
					{
						if (groupNums[currAdaptiveView] != i)
							continue;
						if (includedAdaptiveViews.Contains(currAdaptiveView.Id))
						{
							labelName += (labelName.Length > 0 ? ", " : "" ) + (currAdaptiveView.Default ? 
								currAdaptiveView.DefaultName : currAdaptiveView.Name);
							if (mainView == null)
								mainView = currAdaptiveView;
						}
					}
					if (!string.IsNullOrEmpty(labelName))
					{
						// A heading per group is only needed when more than one view is included.
						if (includedAdaptiveViews.Count > 1)
						{
							AddToCurSec(DocumentFunctions.CreateHeading(labelName,  4));
						}
						// The package is switched to the group's view before annotations are read
						// again, so footnotes and positions match that view's layout.
						dp.UpdateForAdaptiveView(mainView);
						List<DiagramAnnotations> viewAnns = GetAnnotationInfo(diagram, out _);

						GroupAnns(viewAnns, out var viewMainAnns, out var _, out var _);
						foreach (Paragraph pp in CreateScreenshotImageParagraphs(diagram, viewMainAnns,
							tableFootnotes))
						{
							AddToCurSec(pp);
						}
					}
				}
			}
			else
			{
				foreach (Paragraph p in CreateScreenshotImageParagraphs(diagram, mainAnns, tableFootnotes))
				{
					AddToCurSec(p);
				}
			}

			// Submenu and tree annotations were split off by GroupAnns and get their own images
			// after the main screenshot.
			if (menuRelatedAnns.Count > 0)
			{
				GenerateSubMenusSection(menuRelatedAnns, tableFootnotes);
			}

			if (treeRelatedAnns.Count > 0)
			{
				GenerateRootTreeNodesSection(treeRelatedAnns, tableFootnotes);
			}
		}

		private void GenerateScreenshotImage(RPDiagram diagram, List<String> tableFootnotes, List<AnnInfo> mainAnns)
		{
			foreach (Paragraph p in CreateScreenshotImageParagraphs(diagram, mainAnns, tableFootnotes))
			{
				AddToCurSec(p);
			}
		}

		/// <summary>
		/// Renders the diagram, draws footnotes onto the full image, then returns one image
		/// paragraph per slice. Slicing happens only in one-column layout with breaking allowed;
		/// otherwise a single paragraph is returned.
		/// </summary>
		private List<Paragraph> CreateScreenshotImageParagraphs(RPDiagram diagram, List<AnnInfo> anns, List<string> tableFootnotes)
		{
			List<Paragraph> returnValue = new List<Paragraph>();
			var screenshotRenderer = new RPScreenshotRenderer();
			screenshotRenderer.RPDocument = RPDocument;
			using (IImage image = screenshotRenderer.RenderScreenshot(diagram, Options))
			{
				// Footnotes are drawn before slicing, so each slice carries the markers that fall
				// inside it.
				if (Options.ShowFootnotesOnScreenshot)
					DrawScreenshotFootnotes(anns, image, tableFootnotes);

				double spaceHeightNeeded;
				// spaceHeightNeeded is the tallest slice in output units; divided by scaleFactor
				// it gives the slice height in source pixels. Example: height limit 864 with scale
				// 0.5 cuts a 4000-pixel image at 1728, 3456 and 4000.
				var scaleFactor = CalculateScaleFactor(image, out spaceHeightNeeded);

				double totalHeightSliced = 0;
				
				while (totalHeightSliced < image.Height)
				{
					IImage croppedImage;
					IImage memoryToBeRemoved = null;
					if (_NumCols > 1 || !Options.AllowScreenshotsToBreak)
					{
						croppedImage = image;
					}
					else //Cropping image!
					{
						// The last slice is limited to the remaining height, so the crop never
						// reaches past the bottom of the image.
						croppedImage = AxPlatform.DrawingServices.CropImage(image.ToHashedImageRef("", -1, true),
								new Rect(0, totalHeightSliced, image.Width,
									Math.Min(image.Height - totalHeightSliced, spaceHeightNeeded / scaleFactor)));
						memoryToBeRemoved = croppedImage;

	
					}

					// A null crop ends slicing early instead of adding an empty image.
					if (croppedImage != null)
					{
						//We'll just save the image as a png no matter what
						string imgFileName = GenerateImageFileName(".png");
						string croppedSavePath = System.IO.Path.Combine(FileOperations.RunningInstanceTempPath, imgFileName);
						croppedImage.SaveToFile(croppedSavePath, AxImageFormat.Png);
						var size = croppedImage.Size;
						// Only cropped copies are disposed here; the full rendered image is
						// disposed by the enclosing using.
						memoryToBeRemoved?.Dispose();
						Image img = DocumentFunctions.CreateImage(size, croppedSavePath);
						// The image's own size is shrunk by the same factor that was used to
						// choose the slice height.
						img.Width = (int)(img.Width * scaleFactor);
						img.Height = (int)(img.Height * scaleFactor);
						if (Options.ShowBorderOnScreenshot)
						{
							img.StyleOverrides.SetValue(StyleProperty.ImageBorder, true);
						}

						Paragraph p = new Paragraph() {Type = ParagraphType.Image};
						p.AddInlineElement(img);
						returnValue.Add(p);
						
						totalHeightSliced += spaceHeightNeeded / scaleFactor;
						if (_NumCols > 1)
						{
							//Only can do one of these!
							break;
						}
						if (!Options.AllowScreenshotsToBreak)
						{
							break;
						}
					}
					else
					{
						break;
					}
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Draws a numbered marker for each annotation footnote onto the rendered screenshot,
		/// skipping unplaced widgets and, when required, footnotes that no table shows.
		/// </summary>
		private void DrawScreenshotFootnotes(List<AnnInfo> anns, IImage image,
			List<string> tableFootnotes)
		{
			RPWidget currObj = null;
			double scaleFactor = CalculateScaleFactor(image, out var _);
			using (var g = AxPlatform.DrawingServices.GraphicsFromImage(image))
			{
				FootnoteRenderer fr = new FootnoteRenderer(g, image);

				// Markers are drawn at 1/scaleFactor so they keep their size after the image is
				// shrunk: at scale 0.5 they are drawn twice as large.
				if (Options.LockFootnoteAspectRatio)
					fr.Scale = 1 / scaleFactor;

				/*
				 * This entails a whole bunch of messy stuff. The rules are basicly this:
				 * - The footnotes have to be numbered top to bottom
				 * - If there's a group of xy symbols next to each other, they are part of the same object. 
				 *   Draw them with the first one having a rotated x to indicate that there are more to the left.
				 * - Similarly, to differentiate between a secondary footnote below and to the right of an object,
				 *   draw the first one with rotated numbers.
				 */
				int nthCurrObjFootnote = 0;
				// Number of qualifying footnotes on the current widget; markers get a countdown
				// value, so three footnotes on one widget are passed 3, 2 and 1.
				int objFootnotesCount = 0;

				foreach (AnnInfo a in anns)
				{
					if (!StringAdditions.IsNullOrEmpty(a.Footnote) && (!Options.ExcludeFootnotesNotInTables || tableFootnotes.Contains(a.Footnote)))
					{
						RPWidget wid = a.Ann.Owner;
						if (wid.Placed)
						{
							// A new owner restarts the countdown; this relies on footnotes of the
							// same widget being next to each other in anns.
							if (currObj != a.Ann.Owner)
							{
								currObj = a.Ann.Owner;
								objFootnotesCount =
									anns.Where(
											an => !StringAdditions.IsNullOrEmpty(an.Ann.Footnote) && 
												(!Options.ExcludeFootnotesNotInTables || tableFootnotes.Contains(an.Footnote)) && an.Ann.Owner.Placed && an.Ann.Owner == currObj)
										.Count();
								nthCurrObjFootnote = 0;
							}
						
							// Table cell footnotes go inside the cell's corner at its right edge,
							// while other widgets use their own FootnoteLocation shifted by the
							// annotation's offset from the widget's location.
							if (wid is RPTableCell)
								fr.AddFootnote(a.X + wid.Rectangle.Width, a.Y, a.Footnote, FootnotePlacement.InsideCorner,
									objFootnotesCount - nthCurrObjFootnote);
							else
							{
								double x = a.X + wid.Rectangle.Width;
								double y = a.Y;
								if (wid != null)
								{
									var pt = wid.FootnoteLocation + 
									         new Point(a.X - wid.Location.X, a.Y - wid.Location.Y);
									x = pt.X;
									y = pt.Y;
								}

								fr.AddFootnote(x, y, a.Footnote,
									FootnotePlacement.AtCorner, objFootnotesCount - nthCurrObjFootnote);
							}
								

							nthCurrObjFootnote++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the factor that fits the image into the available width and, unless tall images
		/// get sliced, the available height. maxImageHeightInPts returns the height limit for the
		/// caller's slicing. Example: 9360 width at 100% gives 4/3 × 9360 / 20 = 624, so a
		/// 1248-wide image scales by 0.5.
		/// </summary>
		private double CalculateScaleFactor(IImage image, out double maxImageHeightInPts)
		{
			double heightScaleFactor = 1.0;
			double widthScaleFactor = 1.0;
			int pageWidth = DocProps.Width - DocProps.LeftMargin - DocProps.RightMargin;
			int pageHeight = DocProps.Height - DocProps.TopMargin - DocProps.BottomMargin;
			
			if (_NumCols > 1)
			{
				var colWidths = GetTwoColumnWidths();
				//Find out if Screenshot preceeds the column break
				//If so, it's in the first column, otherwise it's in the second
				bool screenshotProceedsColBreak = false;
				// Whichever of Screenshot and ColumnBreak comes first in the order decides the
				// column: Screenshot first means the left column; ColumnBreak first, or neither,
				// means the right.
				foreach (var content in Options.ContentTypeOrder.Cast<AxPair<ContentType, object>>())
				{
					if (content.First == ContentType.Screenshot)
					{
						screenshotProceedsColBreak = true;
						break;
					}
					if (content.First == ContentType.ColumnBreak)
					{
						screenshotProceedsColBreak = false;
						break;
					}
				}
	
				pageWidth = screenshotProceedsColBreak ? colWidths[0] : colWidths[1];
			}
			//1.3333 is the scale factor for the screenshot generation. 96/72 dpi.
			double ptsPerPixel = 4.0 / 3.0;
			//Max width = 5760. But then we need to divide that by 20 to get the pts...
			double maxWidthInPts = ptsPerPixel * (pageWidth * Options.MaxImageWidthPercent) / 20f;
			maxImageHeightInPts = ptsPerPixel * (pageHeight * Options.MaxImageHeightPercent) / 20f;
	
			if (image.Width > maxWidthInPts)
			{
				widthScaleFactor = maxWidthInPts / image.Width;
	
			}
			// A tall image that will be sliced keeps its height factor of 1; only width limits its
			// scale then.
			if (image.Height > maxImageHeightInPts)
			{
				//This is the non-tall version --> tall screenshots get sliced later.
				if (_NumCols != 1 || !Options.AllowScreenshotsToBreak)
					heightScaleFactor = maxImageHeightInPts / image.Height;
			}
	
			// The smaller factor wins, so both limits hold; images within the limits keep factor
			// 1.
			return Math.Min(widthScaleFactor, heightScaleFactor);
		}

		private void SeperateMenuAndNonSubmenuWidgets(List<WidgetInfo> widgets, out List<WidgetInfo> nonSubmenus, out List<WidgetInfo> submenus)
		{
			nonSubmenus = new List<WidgetInfo>();
			submenus = new List<WidgetInfo>();
			
			foreach (var widget in widgets)
			{
				if (!IsInSubmenu(widget.RPWidgetReference))
				{
					if (!IsHiddenTreeNode(widget.RPWidgetReference))
						nonSubmenus.Add(widget);
					if (widget.RPWidgetReference is RPMenu)
						submenus.Add(widget);
				}
			}
		}

		// Sort annotations into three different lists. One for normal screenshots, one for screeshots with submenus, and one for treeNodes
		private void GroupAnns(List<DiagramAnnotations> anns, out List<AnnInfo> diagramAnns,
			out List<AnnInfo> treeAnns, out List<AnnInfo> subMenuAnns)
		{
			diagramAnns = new List<AnnInfo>();
			treeAnns = new List<AnnInfo>();
			subMenuAnns = new List<AnnInfo>();

			bool inSubmenu = false;
			bool inTree = false;

			foreach (var annInfo in anns.SelectMany(dAnns => dAnns.AnnInfosWithDummy))
			{
				var widget = annInfo.Ann.Owner;
				if (widget == null) continue;
				// A widget placed directly on the diagram starts a new run and clears both flags.
				if (widget.Parent is RPDiagram)
				{
					inSubmenu = false;
					inTree = false;
				}

				// A menu nested in another widget is a submenu; it and everything after it up to
				// the next top-level widget go only to subMenuAnns, and are dropped if submenus
				// are not included.
				if (inSubmenu || (widget is RPMenu && widget.Parent is RPWidget))
				{
					inSubmenu = true;
					if (Options.IncludeSubMenus) subMenuAnns.Add(annInfo);
				}
				else
				{
					// Tree annotations can go both to treeAnns and to the main screenshot; they
					// stay out of the main screenshot only when a collapsed tree node hides them.
					if (inTree || widget is RPTreeNode)
					{
						inTree = true;
						if (Options.IncludeExpandedTrees) treeAnns.Add(annInfo);
					}
					if(!inTree || !IsHiddenTreeNode(widget))
						diagramAnns.Add(annInfo);
				}
			}
		}

		/// <summary>
		/// True when any ancestor tree node is collapsed; the widget's own expanded state is not
		/// checked.
		/// </summary>
		private static bool IsHiddenTreeNode(RPWidget widget)
		{
			RPWidget curParent = widget.Parent as RPWidget;
			while (curParent != null)
			{
				if (curParent is RPTreeNode node && !node.IsExpanded)
				{
					return true;
				}

				curParent = curParent.Parent as RPWidget;
			}

			return false;
		}

		private bool IsInSubmenu(RPWidget widget)
		{
			IRPWidgetContainer parent = widget;
			while (!(parent is RPDiagram) && !(parent is RPMenu))
			{
				parent = ((RPWidget) parent).Parent;
			}

			if (parent is RPDiagram)
			{
				return false;
			}

			do
			{
				parent = ((RPWidget) parent).Parent;
			} while (!(parent is RPDiagram) && !(parent is RPMenu));

			return !(parent is RPDiagram);

		}

		/// <summary>
		/// Writes one image per submenu with its footnotes drawn on. Images of submenus belonging
		/// to the same top-level menu, within the same diagram annotation group, share one
		/// paragraph under a single heading named after that menu.
		/// </summary>
		protected void GenerateSubMenusSection(List<AnnInfo> subMenuAnns, List<string> tableFootnotes)
		{
			DiagramAnnotations prevDAnn = null;

			IImage currImage = null;
			RPMenu prevSub = null;
			RPMenu currSub = null;
			RPWidget prevObj = null;
			int prevObjHits = 0;
			Paragraph subsScreenShotPar = new Paragraph();
			foreach (var info in subMenuAnns)
			{
				RPWidget wid = info.Ann.Owner;
				// prevObjHits counts footnotes already drawn on the same widget; the
				// post-increment below passes 0 for the first and 1 for the second.
				if (wid != prevObj) prevObjHits = 0;
				if (wid is RPMenu s && s != currSub)
				{
					if (currImage != null)
					{
						// Before switching submenus, the finished image goes into the paragraph,
						// followed by two spaces.
						subsScreenShotPar.AddInlineElement(FinalizeImage(currImage));
						subsScreenShotPar.AddInlineElement(new Run("  "));
					}

					currSub = s;
					var root = (RPWidget)currSub.Parent;
					
					while (root.Parent is RPWidget parent) root = parent;
					// A new top-level menu, or the same menu in a different diagram group, flushes
					// the current paragraph and starts a new heading, labelled Menu object when
					// the menu has no name.
					if (root != prevSub || prevDAnn != info.Info)
					{
						if (prevSub != null)
						{
							AddToCurSec(subsScreenShotPar);
							subsScreenShotPar = new Paragraph();
						}

						prevSub = (RPMenu)root;
						AddToCurSec(DocumentFunctions.CreateHeading(StringAdditions.Any(root.Name) ? root.Name : Local.GetString("Menu object"), 4));
					}

					currImage?.Dispose();
					currImage = GenerateSubMenuImage(currSub);
				}

				// The parent menu's orientation decides whether the footnote offset starts right
				// of or below the parent menu.
				DrawFootnote(currImage, info, currSub,
					((RPMenu) currSub.Parent).IsVertical, prevObjHits++, tableFootnotes);
				prevObj = wid;
				prevDAnn = info.Info; //To keep track of which submenu this belongs to
			}

			// The last image is finished here because the loop only finishes an image when the
			// next submenu starts.
			subsScreenShotPar.AddInlineElement(FinalizeImage(currImage));
			subsScreenShotPar.AddInlineElement(new Run("  "));
			AddToCurSec(subsScreenShotPar);

			currImage?.Dispose();
		}
		
		/// <summary>
		/// Renders a submenu together with the cell it opens from, that cell's first child, the
		/// submenu and its first table with all that table's nested widgets; First throws when the
		/// submenu holds no table.
		/// </summary>
		private Quaratia.Platform.Drawing.IImage GenerateSubMenuImage(RPMenu sub)
		{
			RPTableCell parent = sub.GetParentCell();
			// first table in submenu
			RPTable indTable = sub.Widgets.OfType<RPTable>().First();
			var screenShotWidgets = new List<RPWidget>() {parent, parent.Widgets.FirstOrDefault(), sub, indTable};
			screenShotWidgets.AddRange(indTable.WidgetsDeep);

			return ScreenshotRenderer.Render(screenShotWidgets.WhereNotNull().Select(obj => new Pair<RPWidget, ScreenShotOptions>(obj,
				new ScreenShotOptions() )).ToList(), Options.DisableSketchOptions);
		}

		/// <summary>
		/// Saves the image as a numbered PNG in the instance temp folder and wraps it in a document
		/// Image of the same size.
		/// </summary>
		private Image FinalizeImage(Quaratia.Platform.Drawing.IImage image)
		{
			string imgFileName = GenerateImageFileName(".png");
			string savePath = System.IO.Path.Combine(FileOperations.RunningInstanceTempPath, imgFileName);
			image.SaveToFile(savePath, AxImageFormat.Png);
			return DocumentFunctions.CreateImage(image.Size, savePath);
		}

		/// <summary>
		/// Draws one footnote marker onto an already rendered image, at the right edge of the
		/// annotated widget measured from root. vert is null for trees; for submenus it shifts the
		/// origin by the parent menu's width when vertical or its height when horizontal.
		/// </summary>
		private void DrawFootnote(IImage image, AnnInfo ann, RPWidget root, bool? vert, int hit,
			List<string> tableFootnotes)
		{
			// The same footnote filter as the main screenshot, so submenu and tree images show the
			// same markers.
			if (StringAdditions.IsNullOrEmpty(ann.Footnote) || (Options.ExcludeFootnotesNotInTables && !tableFootnotes.Contains(ann.Footnote)))
				return;

			var rootXY = Point.EMPTY;
			if (vert != null)
			{
				bool v = (bool) vert;
				RPMenu m = (RPMenu) root.Parent;
				rootXY = new Point(v ? m.Rectangle.Width : 0, v ? 0 : m.Rectangle.Height);
			}

			using (var g = AxPlatform.DrawingServices.GraphicsFromImage(image))
			{
				FootnoteRenderer fr = new FootnoteRenderer(g, image);

				RPWidget wid = ann.Ann.Owner;
				rootXY += wid.OffsetFrom(root);
				fr.AddFootnote(wid.Rectangle.Width + rootXY.X, rootXY.Y, ann.Footnote,
					wid is RPTableCell ? FootnotePlacement.InsideCorner : FootnotePlacement.AtCorner, hit);
			}
		}

		/// <summary>
		/// Writes one image per top-level tree node, expanded in full, with the footnotes of that
		/// tree and its nested nodes drawn on; every image goes into one paragraph separated by two
		/// spaces.
		/// </summary>
		protected virtual void GenerateRootTreeNodesSection(List<AnnInfo> treeAnns, List<string> tableFootnotes)
		{
			IImage currImage = null;
			RPWidget prevObj = null;
			int prevObjHits = 0;
			Paragraph treesScreenShotPar = new Paragraph();
			RPTreeNode currTree = null;
			foreach (var ann in treeAnns)
			{
				RPWidget wid = ann.Ann.Owner;
				RPTreeNode tree = wid as RPTreeNode;
				// Repeated footnotes on the same widget get increasing hit numbers, starting at 0
				// for the first.
				if (wid != prevObj) prevObjHits = 0; else prevObjHits++;

				//We only generate screenshots & footnotes for RPTreeNodes that aren't children of another.
				//Children will show up as part of the largest node's screenshot.
				if (tree?.Parent is RPDiagram)
				{
					if (currImage != null)
					{
						treesScreenShotPar.AddInlineElement(FinalizeImage(currImage));
						treesScreenShotPar.AddInlineElement(new Run("  "));
					}
					

					currTree = tree;
					AddToCurSec(DocumentFunctions.CreateHeading(StringAdditions.Any(currTree.Name) ? currTree.Name : Local.GetString("Tree object"), 4));

					currImage?.Dispose();
					currImage = GenerateTreeImage(currTree);
				}

				DrawFootnote(currImage, ann, currTree, null, prevObjHits, tableFootnotes);
				prevObj = wid;
			}

			treesScreenShotPar.AddInlineElement(FinalizeImage(currImage));
			treesScreenShotPar.AddInlineElement(new Run("  "));
			AddToCurSec(treesScreenShotPar);

			currImage?.Dispose();
		}

		/// <summary>
		/// Expands every child node of the tree before rendering, so collapsed branches are shown;
		/// the tree stays expanded afterwards.
		/// </summary>
		private Quaratia.Platform.Drawing.IImage GenerateTreeImage(RPTreeNode tree)
		{
			tree.ExpandAllChildNodes();
			var screenShotWidgets = new List<RPWidget>() {tree};
			screenShotWidgets.AddRange(tree.WidgetsDeep);
			return ScreenshotRenderer.Render(screenShotWidgets.Select(obj => new Pair<RPWidget, ScreenShotOptions>(obj, 
				new ScreenShotOptions())).ToList(), Options.DisableSketchOptions);
		}

		/// <summary>
		/// Writes the page's note for one property, then, when masters are collapsed into pages,
		/// the same note of each used master under a heading with the master's name.
		/// </summary>
		private void GenerateNote(PropertyName propertyName, RPDiagramPackage dp, List<RPMasterInstance> usedMasters,
			int headingLevel)
		{
			if (!dp.NotesAnnotation.IsPropertyEmpty(propertyName.Name))
			{
				if (Options.ShowNoteNames)
				{
					AddToCurSec(DocumentFunctions.CreateHeading(propertyName.Name,
						Options.NoteNamesUseBasicHeading ? 4 : headingLevel));
				}

				AxAttributedString notes = (AxAttributedString) dp.NotesAnnotation.GetPropertyValue(propertyName.Name);
				AddToCurSec(notes.CreateRichTextParagraphs(Annotation.DEFAULT_STYLE).Cast<BlockElement>());
			}

			// Master notes do not depend on the page's own note; a page with an empty note can
			// still list notes from its masters.
			if (Options.CollapseMastersIntoPagesSection && !Options.ExcludeMasterNotesInPagesSection)
			{
				// Generate master notes
				// Only generate notes for each master once
				AxSet<RPPackageHandle> generatedMasters = new AxSet<RPPackageHandle>();
				foreach (RPMasterInstance master in usedMasters)
				{
					var diagram = master.Master;
					if (!generatedMasters.Contains(diagram.PackageHandle))
					{
						AxAttributedString notes = (AxAttributedString) master.Master.NotesAnnotation.GetPropertyValue(propertyName.Name);
						if (!master.Master.NotesAnnotation.IsPropertyEmpty(propertyName.Name))
						{
							AddToCurSec(DocumentFunctions.CreateHeading(diagram.PackageName,4));
							AddToCurSec(notes.CreateRichTextParagraphs(Annotation.DEFAULT_STYLE)
								.Cast<BlockElement>());
						}
						generatedMasters.Add(master.Master.PackageHandle);
					}
				}
			}
		}

		/// <summary>
		/// Writes the page's interaction description and, when masters are collapsed into pages,
		/// each used master's description once, under its name. Nothing is written, masters
		/// included, when the page itself has no interaction.
		/// </summary>
		private void GeneratePageInteraction(RPDiagramPackage page, List<RPMasterInstance> usedMasters,
			int headingLevel)
		{
			if (Options.IncludePageInteractions && page.HasInteraction)
			{
				if (Options.IncludePageInteractionsHeader)
				{
					AddToCurSec(DocumentFunctions.CreateHeading(Options.PageInteractionsHeader,
						Options.PageInteractionsUseBasicHeading ? 4 : headingLevel));
				}

				var interactionPar = new Paragraph();
				interactionPar.AddInlineElement(new Run(page.Interaction.InteractionDescription));
				AddToCurSec(interactionPar);

				if (Options.CollapseMastersIntoPagesSection)
				{
					// Generate master interactions
					// Only generate interaction for each master once
					AxSet<RPPackageHandle> generatedMasters = new AxSet<RPPackageHandle>();
					foreach (RPMasterInstance master in usedMasters)
					{
						var diagram = master.Master;
						if (!generatedMasters.Contains(diagram.PackageHandle) && diagram.HasInteraction)
						{
							string ixStr = diagram.Interaction.InteractionDescription;
							AddToCurSec(DocumentFunctions.CreateHeading(diagram.PackageName,4));

							Paragraph masterInteractionPar = new Paragraph();
							masterInteractionPar.AddInlineElement(new Run(ixStr));
							AddToCurSec(masterInteractionPar);

							generatedMasters.Add(master.Master.PackageHandle);
						}
					}
				}
			}
		}

		private void GenerateAnnotationTableSection(AnnotationTableDefinition annTable, List<string> colFields,
			List<List<object>> tableValues, int headingLevel)
		{
			AddToCurSec(GenerateAnnotationTable(annTable, colFields, tableValues, headingLevel));
		}

		/// <summary>
		/// Maps each annotation table listed in the content order to its column names and rows; the
		/// same definition listed twice would make ToDictionary throw.
		/// </summary>
		protected Dictionary<AnnotationTableDefinition, Pair<List<String>, List<List<object>>>> PrepareAnnotationTables(List<DiagramAnnotations> anns)
		{
			return Options.ContentTypeOrder.Cast<AxPair<ContentType, object>>().Where(content => content.First == ContentType.AnnotationTable).Select(content => (AnnotationTableDefinition) content.Second).ToDictionary(table => table, table => GetAnnotationTableColsAndValues(table, anns));
		}

		/// <summary>
		/// Returns a section with the optional heading followed by the table, or an empty section
		/// when the table has no rows, in which case the heading is left out too.
		/// </summary>
		protected Section GenerateAnnotationTable(AnnotationTableDefinition annTable, List<string> colFields,
			List<List<object>> tableValues, int headingLevel)
		{
			var heading = annTable.IncludeHeader ? DocumentFunctions.CreateHeading(annTable.Header, headingLevel) : null;
			Section returnValue = new Section();
			if (tableValues.Count > 0)
			{
				var maxWidth = GetAnnotationTableMaxWidth(annTable);
				returnValue.AddFrom(CreateFormattedDocTable(tableValues, colFields, heading, maxWidth), false);
			}

			return returnValue;
		}

		/// <summary>
		/// Returns the printable width, or in two-column layout the width of the column this table
		/// falls in: the left one when the table comes before ColumnBreak in the order.
		/// </summary>
		private int GetAnnotationTableMaxWidth(AnnotationTableDefinition annTable)
		{
			int pageWidth = DocProps.Width - DocProps.LeftMargin - DocProps.RightMargin;
			if (_NumCols > 1)
			{
				var colWidths = GetTwoColumnWidths();
				//Find out if this annotation table preceeds the column break
				//If so, it's in the first column, otherwise it's in the second
				bool annotationTableProceedsColBreak = false;
				foreach (var content in Options.ContentTypeOrder.Cast<AxPair<ContentType, object>>())
				{
					if (content.First == ContentType.AnnotationTable && 
						((AnnotationTableDefinition) content.Second) == annTable)
					{
						annotationTableProceedsColBreak = true;
						break;
					}
					if (content.First == ContentType.ColumnBreak)
					{
						annotationTableProceedsColBreak = false;
						break;
					}
				}

				pageWidth = annotationTableProceedsColBreak ? colWidths[0] : colWidths[1];
			}


			return pageWidth;
		}

		/// <summary>
		/// Selected column names in definition order; with RemoveEmptyColumns only columns having a
		/// non-empty value in at least one annotation or dummy are kept.
		/// </summary>
		private Pair<List<String>, List<List<object>>> GetAnnotationTableColsAndValues(AnnotationTableDefinition annTable, 
			List<DiagramAnnotations> anns)
		{
			List<String> colFieldsList =
				new List<string>(annTable.Columns.Where(col => col.Selected).Select(col => col.TextValue));
			if (annTable.RemoveEmptyColumns)
			{
				colFieldsList = new List<string>(FindFieldsWithValues(anns, colFieldsList));
			}

			return new Pair<List<string>, List<List<object>>>(colFieldsList, BuildAnnotationTable(colFieldsList, anns, annTable));
		}

		public static IEnumerable<String> FindFieldsWithValues(List<DiagramAnnotations> anns, IEnumerable<string> colFields)
		{
			return colFields.Where(field => FieldWithValueExists(anns, field));
		}

		private static bool FieldWithValueExists(IEnumerable<DiagramAnnotations> anns, string colField)
		{
			return anns.SelectMany(dAnns => dAnns.AnnInfosWithDummy)
				.Any(info => FieldWithValueExists(info, colField));
		}

		private static bool FieldWithValueExists(AnnInfo info, string colField)
		{
			return StringAdditions.Any(FieldValue(info, colField));
		}

		/// <summary>
		/// Reads a column's value from an annotation: special fields come from the owning widget,
		/// and any other name is read as an annotation property. Annotations without an owner give
		/// null or empty for widget-based fields.
		/// </summary>
		private static string FieldValue(AnnInfo info, string colField)
		{
			var ann = info.Ann;
			switch (AnnotationTableSpecialFieldFunctions.GetEnumFromFriendlyName(colField))
			{
				case AnnotationTableSpecialField.Label:
					return ann.Owner?.Name;
				case AnnotationTableSpecialField.Footnotes:
					return ann.Footnote;
				case AnnotationTableSpecialField.Interactions:
					return ann.Owner?.Interaction?.InteractionDescription;
				case AnnotationTableSpecialField.ToolTip:
					return ann.Owner?.ToolTip;
				case AnnotationTableSpecialField.Text:
					return CheckForText(ann.Owner);
				case AnnotationTableSpecialField.ListOptions:
					return CheckForListOptions(ann.Owner);
				case AnnotationTableSpecialField.LocationAndSize:
					return ann.Owner != null ? GetLocationAndSize(info) : "";
				default:
					//No owner == no additional fields
					return ann.GetPropertyTextValue(colField);
			}
		}

		/// <summary>
		/// Finds display text: a text widget's own text, the first text widget inside a tree node's
		/// shapes, an inline link's text, or else the first direct text-widget child; empty when
		/// none is found.
		/// </summary>
		private static string CheckForText(RPWidget w)
		{
			if (w == null)
				return "";

			if (w is RPTextWidget textWidget)
				return textWidget.Text;

			if (w is RPTreeNode node)
			{
				foreach (var widget in node.Widgets)
				{
					if (widget is RPShape shape)
					{
						foreach (RPWidget subWidget in shape.Widgets)
						{
							if (subWidget is RPTextWidget txtWidget)
							{
								return txtWidget.Text;
							}
						}
					}
				}

				return "";
			}

			if (w is RPInlineLink link)
			{
				return link.Text;
			}

			foreach (var widget in w.Widgets.OfType<RPTextWidget>())
				return widget.Text;

			return "";
		}

		/// <summary>
		/// Lists a list widget's options one per line and marks selected ones. Example: options
		/// Red, Green, Blue with index 1 selected give "Red\nGreen (selected)\nBlue". Other widgets
		/// give an empty string.
		/// </summary>
		private static string CheckForListOptions(RPWidget w)
		{
			string itemList = "";

			if (w == null)
				return itemList;

			if (w is RPListObject listObject)
			{
				var selIndexes = listObject.SelectedIndicies.ToList();
				int count = 0;
				foreach (var item in listObject.Options)
				{
					itemList += (itemList.Length > 0 ? "\n" : "" ) + item + (selIndexes.Contains(count++) ? Local.GetString(" (selected)") : "");
				}
			}

			return itemList;
		}

		private static ulong GetFootnoteValues(string footnote)
		{
			if (StringAdditions.IsNullOrEmpty(footnote))
				return 0;

			ulong returnVal = 0;
			bool numbersOnly = false;
			ulong multiplier = 1;
			for (int i = footnote.Length - 1; i >= 0; i--)
			{
				char c = footnote[i];
				var charCode = (short) c;
				if (char.IsDigit(c))
				{
					returnVal += multiplier * (ushort) (charCode - ZERO_CHARCODE);
					multiplier *= 10;
				}
				else
				{
					if (!numbersOnly)
					{
						multiplier = int.MaxValue;
						numbersOnly = true;
					}
					returnVal += multiplier * (ushort) (charCode - A_CHARCODE + 1);
					multiplier *= 27;
				}
			}

			return returnVal;
		}

		/// <summary>
		/// Builds table rows in display order: with OnlyWidgetsWithFootnotes only real annotations
		/// are used, in diagram order; otherwise dummies are included and the rows are ordered by
		/// on-screen position.
		/// </summary>
		private List<List<object>> BuildAnnotationTable(IEnumerable<string> colFieldsList,
			List<DiagramAnnotations> anns, AnnotationTableDefinition annTable)
		{
			List<List<object>> returnValue = new List<List<object>>();
			// No columns means no rows, even when annotations exist.
			if (colFieldsList.IsEmpty())
				return returnValue;

			List<AnnInfo> orderedAnns = new List<AnnInfo>();
			if (annTable.OnlyWidgetsWithFootnotes)
			{
				foreach (var dAnns in anns)
				{
					orderedAnns.AddRange(dAnns.Anns.Select(ann =>
						new AnnInfo(ann, dAnns)));
				}
			}
			else
			{
				GetAnnOrderedByLoc(orderedAnns, anns);
			}

			foreach (var ann in orderedAnns)
			{
				List<object> currRow = new List<object>();
				BuildAnnotationRow(colFieldsList, returnValue, currRow, ann, annTable);
			}

			return returnValue;
		}

		/// <summary>
		/// Inserts each annotation into orderedAnns by position, roughly top to bottom and left to
		/// right. Floating annotations and the very first one are appended, and an annotation on
		/// the same root widget as the previous one is placed right after it, via the index i.
		/// </summary>
		private void GetAnnOrderedByLoc(List<AnnInfo> orderedAnns, List<DiagramAnnotations> anns)
		{
			foreach (var dAnns in anns)
			{
				RPWidget prevObj = null; 
				int i = 0;

				foreach (var ann in dAnns.AnnsWithDummy)
				{
					AnnInfo info = new AnnInfo(ann, dAnns);

					//The first annotation or a dummy floating one
					if (ann.Owner == null || orderedAnns.Count == 0)
					{
						orderedAnns.Add(info);
						prevObj = ann.Owner;
					}
					else if(info.RootWidget == prevObj)
					{
						//It's in the same widget as the last, so insert it at the same widget.
						orderedAnns.Insert(++i, info);
					}					
					else 
					{
						/*
						 * Now the basic algorithim is simply go through the list of annotations
						 * until you find one that is above or equal height and to the left of 
						 * the one we want to insert. Insert it there! This will likely have lots
						 * of Footnote collisions.
						 */
						int j = 0;
						for (; j < orderedAnns.Count; j++)
						{
							AnnInfo comp = orderedAnns[j];
							// Rows within 10 units of each other count as one line and are ordered
							// by X. Example: an existing entry at Y 100, X 50 and a new one at Y
							// 105, X 20 put the new one first; a new one at Y 200 moves further
							// down.
							if (comp.Ann.Owner == null || info.Y <= comp.Y - 10 ||
								(info.Y <= comp.Y + 10 && info.X <= comp.X))
							{
								break;
							}
						}

						orderedAnns.Insert(j, info);
						prevObj = ann.Owner;
						i = j;
					}
				}
			}
		}

		private bool NonAnnIntSelected(AnnotationTableDefinition annTable)
		{
			foreach (var selObj in annTable.Columns)
			{
				if (selObj.Selected)
				{
					if (selObj.TextValue == AnnotationTableSpecialFieldFunctions.GetFriendlyName(AnnotationTableSpecialField.Text) || 
						selObj.TextValue == AnnotationTableSpecialFieldFunctions.GetFriendlyName(AnnotationTableSpecialField.ToolTip) || 
					    selObj.TextValue == AnnotationTableSpecialFieldFunctions.GetFriendlyName(AnnotationTableSpecialField.ListOptions) ||
					    selObj.TextValue == AnnotationTableSpecialFieldFunctions.GetFriendlyName(AnnotationTableSpecialField.LocationAndSize))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Adds one cell per column, so cells line up with the header row, then decides whether to
		/// keep the row. Label, interaction and footnote cells only mark the row as having content;
		/// the other columns also decide whether it counts as empty for RemoveEmptyRows.
		/// </summary>
		private void BuildAnnotationRow(IEnumerable<string> colFieldsList, List<List<object>> returnValue, List<object> curRow,
			AnnInfo info, AnnotationTableDefinition annTable)
		{
			if (annTable.ApplyCustomFilter && !WidgetPassesFilter(info, annTable))
			{
				return;
			}

			RPAnnotation ann = info.Ann;

			bool nonEmptyRowIsPresent = false;
			bool wholeRowIsEmpty = true;
			foreach (var colField in colFieldsList)
			{
				switch (AnnotationTableSpecialFieldFunctions.GetEnumFromFriendlyName(colField))
				{
					case AnnotationTableSpecialField.Label:
						nonEmptyRowIsPresent |= BuildLabelField(curRow, ann.Owner);
						break;
					case AnnotationTableSpecialField.Interactions:
						nonEmptyRowIsPresent |= BuildInteractionField(curRow, ann, annTable.OnlyWidgetsWithFootnotes);
						break;
					case AnnotationTableSpecialField.Footnotes:
						nonEmptyRowIsPresent |= BuildFootnoteField(curRow, info.Footnote);
						break;
					case AnnotationTableSpecialField.ToolTip:
						wholeRowIsEmpty &= !BuildToolTipField(curRow, ann.Owner);
						break;
					case AnnotationTableSpecialField.Text:
						wholeRowIsEmpty &= !BuildTextField(curRow, ann, annTable.OnlyWidgetsWithFootnotes);
						break;
					case AnnotationTableSpecialField.ListOptions:
						wholeRowIsEmpty &= !BuildListOptionsField(curRow, ann.Owner);
						break;
					case AnnotationTableSpecialField.LocationAndSize:
						wholeRowIsEmpty &= !BuildLocationAndSizeField(curRow, info);
						break;

					default:
						wholeRowIsEmpty &= !BuildPropertyFields(curRow, ann, colField);
						break;
				}
			}

			// Example: a row whose only value is the label "Button1", with an empty Text column,
			// is kept, unless RemoveEmptyRows is set, because no column other than label,
			// interaction or footnote holds a value.
			nonEmptyRowIsPresent |= !wholeRowIsEmpty;

			if (!nonEmptyRowIsPresent)
			{
				return;
			}

			if (annTable.RemoveEmptyRows && wholeRowIsEmpty) 
				return;

			returnValue.Add(curRow);
		}

		/// <summary>
		/// Applies the table's custom filter to the annotation's value in the filter field, a
		/// property name or a field name. A missing value compares as empty, and an unknown
		/// comparison excludes the row.
		/// </summary>
		private bool WidgetPassesFilter(AnnInfo info, AnnotationTableDefinition annTable)
		{
			if (annTable.FilterField == null)
				return true;

			var objectVal = FieldValue(info,(annTable.FilterField is PropertyName p) ? p.Name : (string)annTable.FilterField) ?? "";
			var filterVal = annTable.FilterValue;

			switch (annTable.FilterComparitor)
			{
				case FilterComparitor.REQUIRE:
					return objectVal.Equals(filterVal);
				case FilterComparitor.DISALLOW:
					return !objectVal.Equals(filterVal);
				case FilterComparitor.STRINGCONTAINS:
					return objectVal.Contains(filterVal);
				case FilterComparitor.STRINGNOTCONTAINS:
					return !objectVal.Contains(filterVal);
				case FilterComparitor.ORLIST:
					// List matches are exact after splitting on ';', with no trimming:
					// "High;Medium" matches "Medium", while "High; Medium" only matches " Medium".
					return filterVal.Split(';').Contains(objectVal);
				case FilterComparitor.NORLIST:
					return !filterVal.Split(';').Contains(objectVal);
				
				default:
					return false;
			}
		}

		/** This is the default value getter. It'll recurse through the widgets. If it's found
		 *  something, it'll recurse no more. This will cause weird behavior for grids (you'll probably
		 *  only get something for the first grid cell. It would be desirable to get table values
		 *  to work here too, but it's "hard" (or at least tedious)
		 */
		private static bool BuildPropertyFields(List<object> curRow, RPAnnotation ann, string colField)
		{
			foreach (string propName in ann.PropertyNames)
			{
				if (colField.Equals(propName))
				{
					string val = ann.GetPropertyTextValue(propName);
					bool nonEmptyRow = !val.IsEmpty();
					// Rich text values are added as a sequence of block elements instead of a
					// string, and the row is judged non-empty from the plain-text form.
					if (ann.IsRichTextValue(propName))
					{
						object richVal = ann.GetPropertyValue(propName);
						curRow.Add(((AxAttributedString)richVal).CreateRichTextParagraphs(Annotation.DEFAULT_STYLE).Cast<BlockElement>());
					}
					else
					{
						curRow.Add(val);
					}

					return nonEmptyRow;
				}
			}
			// A column naming a property the annotation lacks still gets an empty cell, keeping
			// columns aligned.
			curRow.Add("");
			return false;
		}

		/// <summary>
		/// With requireProp set, the annotation must also allow interactions before the owner's
		/// interaction is shown.
		/// </summary>
		private static bool BuildInteractionField(List<object> curRow, RPAnnotation ann, bool requireProp)
		{
			if (!requireProp || ann.AllowIx())
			{
				if (ann.Owner?.HasInteraction ?? false)
				{
					curRow.Add(ann.Owner.Interaction.InteractionDescription);
					return true;
				}
			}
			curRow.Add("");
			return false;
		}

		private static bool BuildLabelField(List<object> curRow, RPWidget widget)
		{
			string label = widget?.Name ?? "";
			curRow.Add(label);
			return StringAdditions.Any(label);
		}

		private static bool BuildFootnoteField(List<object> currRow, string footnote)
		{
			currRow.Add(footnote);
			return StringAdditions.Any(footnote);
		}

		private static bool BuildToolTipField(List<object> curRow, RPWidget widget)
		{
			string toolTip = widget?.ToolTip ?? "";
			curRow.Add(toolTip);
			return StringAdditions.Any(toolTip);
		}

		private static bool BuildTextField(List<object> curRow, RPAnnotation ann, bool requireProp)
		{
			// With requireProp set, an annotation that does not allow text gets an empty cell.
			string txt = requireProp && !ann.AllowText() ? "" : CheckForText(ann.Owner);
			curRow.Add(txt);
			return StringAdditions.Any(txt);
		}

		private static bool BuildListOptionsField(List<object> curRow, RPWidget widget)
		{
			string itemList = CheckForListOptions(widget);
			curRow.Add(itemList);
			return StringAdditions.Any(itemList);
		}

		/// <summary>
		/// Widgetless annotations have no rectangle, so they get an empty location cell.
		/// </summary>
		private static bool BuildLocationAndSizeField(List<object> curRow, AnnInfo info)
		{
			if (info.Ann.Owner != null)
			{
				curRow.Add(GetLocationAndSize(info));
				return true;
			}
			curRow.Add("");
			return false;
		}

		/// <summary>
		/// Formats as "x, y; width, height", for example "120, 40; 200, 30", using the annotation's
		/// position on the screenshot and the widget's size.
		/// </summary>
		private static string GetLocationAndSize(AnnInfo info)
		{
			return $"{info.X}, {info.Y}; {info.Ann.Owner.Rectangle.Width}, {info.Ann.Owner.Rectangle.Height}";
		}

		/// <summary>
		/// The optional heading goes into the same section directly before the table, followed by
		/// the header row and one row per data row.
		/// </summary>
		private Section CreateFormattedDocTable(List<List<object>> table, IEnumerable<string> colFields, Heading heading,
			int width)
		{
			Section returnValue = new Section();
			List<String> colFieldsList = new List<string>();
			colFieldsList.AddRange(colFields);

			if (heading != null)
				returnValue.AddBlockElement(heading);

			SpecTable grid = DocumentFunctions.CreateTable();
			grid.ColWidths = GetColWidths(colFieldsList, width);

			grid.AddRow(CreateHeadingsRow(colFieldsList));

			foreach (var row in table)
			{
				grid.AddRow(DocumentFunctions.CreateRow(row));
			}

			returnValue.AddBlockElement(grid);
			return returnValue;
		}

		/// <summary>
		/// Splits the width by weight: a footnote column weighs 1 and every other column 2.
		/// Example: Footnotes, Label and Interactions at 9000 give a total weight of 5 and widths
		/// 1800, 3600 and 3600; truncation can leave the sum slightly under the width.
		/// </summary>
		private List<int> GetColWidths(List<string> colFieldsList, int width)
		{
			const double footnoteColumnWidth = 1.0;
			const double generalColumnWidth = 2.0;
			List<int> widths = new List<int>();
			string footnoteField = AnnotationTableSpecialFieldFunctions.GetFriendlyName(AnnotationTableSpecialField.Footnotes);
			double totalWidth = 0;
			int curInd = 0;
			int footnoteColumn = -1;
			foreach (var cellName in colFieldsList)
			{
				if (cellName == footnoteField)
				{
					footnoteColumn = curInd;
					totalWidth += footnoteColumnWidth;
				}
				else
				{
					totalWidth += generalColumnWidth;
				}
				curInd++;
			}

			for (int i = 0; i < colFieldsList.Count; i++)
			{
				widths.Add(i == footnoteColumn ? (int)(width * footnoteColumnWidth / totalWidth) : 
					(int)(width * generalColumnWidth / totalWidth));
			}

			return widths;
		}

		private TableRow CreateHeadingsRow(List<string> colFieldsList)
		{
			TableRow headingRow = new TableRow();
			headingRow.AddCells(colFieldsList.Select(field => DocumentFunctions.CreateCell(GetCellHeading(field))));

			return headingRow;
		}

		/// <summary>
		/// Special fields show the configured heading text; property columns show the property name
		/// itself.
		/// </summary>
		private string GetCellHeading(string field)
		{
			switch( AnnotationTableSpecialFieldFunctions.GetEnumFromFriendlyName(field))
			{
				case AnnotationTableSpecialField.Label:
					return Options.LabelFieldHeading;
				case AnnotationTableSpecialField.Footnotes:
					return Options.FootnoteFieldHeading;
				case AnnotationTableSpecialField.Interactions:
					return Options.InteractionFieldHeading;
				case AnnotationTableSpecialField.ToolTip:
					return Options.ToolTipHeading;
				case AnnotationTableSpecialField.Text:
					return Options.TextHeading;
				case AnnotationTableSpecialField.ListOptions:
					return Options.ListOptionsHeading;
				case AnnotationTableSpecialField.LocationAndSize:
					return Options.LocationAndSizeHeading;
			}

			return field;
		}


		/// <summary>
		/// Lists the names of masters recorded as used by the package, separated by line breaks,
		/// under an optional heading.
		/// </summary>
		private void GeneratePageMasterList(RPDiagramPackage dp, int headingLevel)
		{
			if (!Options.IncludeUsedMasters)
				return;

			if (dp.PackageInfo.UsedMasters.Any())
			{
				if (Options.IncludeUsedMastersHeader)
				{
					AddToCurSec(DocumentFunctions.CreateHeading(Options.UsedMastersHeader, headingLevel));
				}

				Paragraph p = new Paragraph();
				bool first = true;
				foreach (RPPackageHandle handle in dp.PackageInfo.UsedMasters)
				{
					if (!first)
						p.AddInlineElement(new LineBreak());

					p.AddInlineElement(new Run(RPDocument.GetPackageInfo(handle).PackageName));
					first = false;
				}

				AddToCurSec(p);
			}
		}

		/// <summary>
		/// Lists each distinct master found among the instances once, for diagrams that have no
		/// package of their own.
		/// </summary>
		private void GeneratePanelMasterList(IEnumerable<RPMasterInstance> masterInstances, int headingLevel)
		{
			if (masterInstances.Any())
			{
				if (Options.IncludeUsedMastersHeader)
				{
					AddToCurSec(DocumentFunctions.CreateHeading(Options.UsedMastersHeader, headingLevel));
				}
				List<RPPackageHandle> masterHandlesToSkip = new List<RPPackageHandle>();

				Paragraph p = new Paragraph();
				var first = true;
				foreach (var master in MastersUsedInMasterInstances(masterInstances))
				{
					if (!masterHandlesToSkip.Contains(master.PackageHandle))
					{
						if (!first)
							p.AddInlineElement(new LineBreak());

						p.AddInlineElement(new Run(master.PackageName));
						masterHandlesToSkip.Add(master.PackageHandle);
						first = false;
					}
				}

				AddToCurSec(p);
			}
		}

		private IEnumerable<RPMaster> MastersUsedInMasterInstances(IEnumerable<RPMasterInstance> masterInstances)
		{
			AxSet<RPMaster> returnVal = new AxSet<RPMaster>();
			foreach (var master in masterInstances)
			{
				returnVal.Add(master.Master);
			}

			return returnVal;
		}

		/// <summary>
		/// Retrieves page ID's based on the users chosen specialization options. Makes sure the 
		/// package handle has not been collapsed.
		/// </summary>
		/// <param name="doc">A representation of the Quaratia file</param>
		/// <returns>A list of IDs of the pages that require a detailed specification</returns>
		private IEnumerable<RPPackageHandle> GetPageIdsToGenerate(RPDocument doc)
		{
			if (Options.GenerateEntireDocument)
			{
				return GetDepthFirstPackageIds(doc.Sitemap);
			}
			else
			{
				List<RPPackageHandle> sitemap = GetDepthFirstPackageIds(doc.Sitemap);
				AxSet<RPPackageHandle> idsFromGuids = new AxSet<RPPackageHandle>(GetPackageIdsFromGuids(Options.PageIdsToGenerate));
				return sitemap.Where(id => idsFromGuids.Contains(id));
			}
		}

		/// <summary>
		/// Selects masters from the master map, optionally drops custom-widget masters and masters
		/// not reachable from the generated pages, then returns the result in master-map
		/// depth-first order.
		/// </summary>
		private IEnumerable<RPPackageHandle> GetMasterIdsToGenerate(RPDocument doc)
		{
			AxSet<RPPackageHandle> returnVal;
			AxSet<RPPackageHandle> selectedMasters = new AxSet<RPPackageHandle>();
			
			if (Options.GenerateAllMasters)
			{
				selectedMasters.Add(GetDepthFirstPackageIds(doc.Mastermap));
			}
			else
			{
				List<RPPackageHandle> sitemap = GetDepthFirstPackageIds(doc.Mastermap);
				AxSet<RPPackageHandle> idsFromGuids =
					new AxSet<RPPackageHandle>(GetPackageIdsFromGuids(Options.MasterIdsToGenerate));
				foreach (var packageHandle in sitemap)
				{
					if (idsFromGuids.Contains(packageHandle))
						selectedMasters.Add(packageHandle);
				}
			}

			if (Options.ExcludeCustomWidgets)
			{
				AxSet<RPPackageHandle> nonCustomWidgetMasters = new AxSet<RPPackageHandle>();
				foreach (var packageHandle in selectedMasters)
				{
					if (((RPMasterPackageInfo) RPDocument.GetPackageInfo(packageHandle)).Mode != RPMasterMode.CustomWidget)
					{
						nonCustomWidgetMasters.Add(packageHandle);
					}
				}

				selectedMasters = nonCustomWidgetMasters;
			}

			// Used masters are gathered transitively from the pages to generate, so a master used
			// only by another master also counts.
			if (Options.OnlyGenerateUsedMasters)
			{
				returnVal = new AxSet<RPPackageHandle>();
				//Generate list of used masters recursively
				foreach (var packageHandle in GetPageIdsToGenerate(doc))
				{
					GetRecursiveUsedMasters(returnVal, packageHandle);
				}

				returnVal.Intersection(selectedMasters);
			}
			else returnVal = selectedMasters; //Messy but I don't changed originals

			return GetDepthFirstPackageIds(doc.Mastermap).Where(id => returnVal.Contains(id));
		}

		/// <summary>
		/// Adds every master reachable from the package through used masters; the membership check
		/// stops repeats, so cycles between masters end.
		/// </summary>
		private void GetRecursiveUsedMasters(AxSet<RPPackageHandle> usedMasters, RPPackageHandle packageToCheck)
		{
			foreach (var handle in RPDocument.GetPackageInfo(packageToCheck).UsedMasters)
			{
				if (!usedMasters.Contains(handle))
				{
					usedMasters.Add(handle);
					GetRecursiveUsedMasters(usedMasters, handle);
				}
			}
		}


		/// <summary>
		/// Writes the optional master list heading, then the master map as one paragraph of
		/// indented lines.
		/// </summary>
		protected virtual void GenerateMastersList(RPDocument doc, IEnumerable<RPPackageHandle> generatedMasters, int headingLevel)
		{
			if (Options.IncludeMasterListHeader)
			{
				AddToCurSec(DocumentFunctions.CreateHeading(Options.MasterListHeader, headingLevel));
			}

			AxSet<RPPackageHandle> generatedMasterSet = new AxSet<RPPackageHandle>(generatedMasters);

			Paragraph p = new Paragraph();
			CreateMastersList(doc.Mastermap, generatedMasterSet, p);
			AddToCurSec(p);
		}
		

		/// <summary>
		/// isFirst stays true until something is actually written, so root nodes that add nothing
		/// do not leave a leading line break.
		/// </summary>
		private void CreateMastersList(RPTreeMap tm, AxSet<RPPackageHandle> generatedMasters, Paragraph p)
		{
			bool isFirst = true;
			foreach (RPTreeMapNode mapNode in tm.RootNodes)
			{
				CreateMastersListHelper(mapNode, 0, generatedMasters, p, isFirst);
				if (isFirst && p.Content.Any())
				{
					isFirst = false;
				}
			}
		}

		/// <summary>
		/// Writes folders always and master pages either all or only those in packagesToInclude,
		/// indenting by depth and separating lines with breaks. Children are visited even when
		/// their parent adds nothing, so a listed master inside a folder still appears.
		/// </summary>
		private void CreateMastersListHelper(RPTreeMapNode node, int depth, AxSet<RPPackageHandle> packagesToInclude, Paragraph p, bool isFirst)

		{
			if (node.NodeType == RPTreeMapNodeType.Folder)
			{
				if (!isFirst)
					p.AddInlineElement(new LineBreak());
				AddTabs(p,depth);
				p.AddInlineElement(new Run(node.NodeValue.ToString()));
				isFirst = false;
			}
			else if (node.NodeType == RPTreeMapNodeType.Page)
			{
				if (Options.OnlyListGeneratedMasters)
				{
					//Make sure the package is inlcuded in our list of packages we want to include before we add it to our list
					if (packagesToInclude.Contains((RPPackageHandle) node.NodeValue))
					{
						String pageLabel = RPDocument.GetPackageInfo((RPPackageHandle) node.NodeValue).PackageName;
						if (!isFirst)
							p.AddInlineElement(new LineBreak());
						AddTabs(p, depth);
						p.AddInlineElement(new Run(pageLabel));
						isFirst = false;
					}
				}
				else //No filtering -- add them all to our list
				{
					String pageLabel = RPDocument.GetPackageInfo((RPPackageHandle) node.NodeValue).PackageName;
					if (!isFirst)
						p.AddInlineElement(new LineBreak());
					AddTabs(p, depth);
					p.AddInlineElement(new Run(pageLabel));
					isFirst = false;
				}
			}

			depth++;
			foreach (RPTreeMapNode childNode in node.ChildNodes)
			{
				CreateMastersListHelper(childNode, depth, packagesToInclude, p, isFirst);
				// Once the paragraph has content, every later line needs a break before it.
				isFirst = isFirst && !p.Content.Any();
			}

		}

		/// <summary>
		/// One tab per depth level: depth 2 indents with two tabs.
		/// </summary>
		private void AddTabs(Paragraph p, int count)
		{
			for (int i = 0; i < count; i++)
				p.AddInlineElement(new Tab());
		}


		private List CreateMastersNumberedList(RPTreeMap tm, AxSet<RPPackageHandle> generatedMasters)
		{
			List mastersList = new List() {ListStyle = ListStyle.Numbered};
			foreach (var node in tm.RootNodes)
			{
				CreateMastersNumberedListHelper(node, mastersList, 0, generatedMasters);
			}

			return mastersList;
		}

		private void CreateMastersNumberedListHelper(RPTreeMapNode node, List siteNumberedList, int depth, AxSet<RPPackageHandle> packagesToInclude)
		{
			if (node.NodeType == RPTreeMapNodeType.Folder)
			{
				siteNumberedList.Add(DocumentFunctions.CreateIndentedListParagraph(node.NodeValue.ToString(), depth));
			}
			else if (node.NodeType == RPTreeMapNodeType.Page)
			{
				if (Options.OnlyListGeneratedMasters)
				{
					//Make sure the package is inlcuded in our list of packages we want to include before we add it to our list
					if (packagesToInclude.Contains((RPPackageHandle)node.NodeValue))
					{
						string pageLabel = RPDocument.GetPackageInfo((RPPackageHandle)node.NodeValue).PackageName;
						siteNumberedList.Add(DocumentFunctions.CreateIndentedListParagraph(pageLabel, depth));
					}
				}
				else //No filtering -- add them all to our list
				{
					string pageLabel = RPDocument.GetPackageInfo((RPPackageHandle)node.NodeValue).PackageName;
					siteNumberedList.Add(DocumentFunctions.CreateIndentedListParagraph(pageLabel, depth));
				}
			}

			depth++;
			foreach (var child in node.ChildNodes)
			{
				CreateMastersNumberedListHelper(child, siteNumberedList, depth, packagesToInclude);
			}
		}

		/// <summary>
		/// Null elements, sections and sequences are ignored, so callers can pass optional headings
		/// without checking.
		/// </summary>
		private void AddToCurSec(BlockElement b)
		{
			if (b != null)
				_CurSection.AddBlockElement(b);
		}

		private void AddToCurSec(IEnumerable<BlockElement> b)
		{
			if (b != null)
				_CurSection.AddFrom(b);
		}

		private void AddToCurSec(Section s)
		{
			if (s != null)
				_CurSection.AddFrom(s, false);
		}

		/// <summary>
		/// Taken from RPCorePostProcessing - GetIdsDeepFirst
		/// Provides us with a depth first list of all ids in the sitemap
		/// This way we get the specs in the same order as the sitemap
		/// </summary>
		/// <param name="tm"></param>
		/// <returns></returns>
		public static List<RPPackageHandle> GetDepthFirstPackageIds(RPTreeMap tm)
		{
			List<RPPackageHandle> deepIdList = new List<RPPackageHandle>();
			foreach (var node in tm.RootNodes)
			{
				GetDepthFirstPackageIdsHelper(node, deepIdList);
			}

			return deepIdList;
		}

		/// <summary>
		/// Pre-order walk: a page comes before its children, and folders only pass their children
		/// through.
		/// </summary>
		private static void GetDepthFirstPackageIdsHelper(RPTreeMapNode node, List<RPPackageHandle> ids)
		{
			if (node.NodeType == RPTreeMapNodeType.Page)
			{
				ids.Add((RPPackageHandle) node.NodeValue);
			}

			foreach (var child in node.ChildNodes)
			{
				GetDepthFirstPackageIdsHelper(child, ids);
			}
		}

		/// <summary>
		/// Starts from a copy of the masters done on earlier pages; masters expanded here are added
		/// to it and returned through newMastersGenerated.
		/// </summary>
		private List<DiagramAnnotations> GetAnnotationInfo(RPDiagram diagram, out AxSet<RPPackageHandle> newMastersGenerated)
		{
			List<DiagramAnnotations> returnValue = new List<DiagramAnnotations>();
			GetAnnotationInfoHelper(returnValue, diagram, new PrefixGenerator(), Point.EMPTY,
				newMastersGenerated = new AxSet<RPPackageHandle>(_MastersAlreadyGeneratedOnPages));
			return returnValue;
		}

		/// <summary>
		/// Adds one DiagramAnnotations entry for this diagram, then recurses into each master
		/// instance when masters are collapsed into pages. The offset accumulates each instance's
		/// location, so master annotations are positioned in page coordinates.
		/// </summary>
		private void GetAnnotationInfoHelper(List<DiagramAnnotations> anns, RPDiagram diagram, 
			PrefixGenerator prefixGen, Point offset, AxSet<RPPackageHandle> excludedMasters)
		{
			bool collapseMasterAnnsIntoPagesAnns = Options.CollapseMastersIntoPagesSection;
			bool firstMasterAnnsUseInPagesAnns = Options.FirstMasterUseInPagesSection;

			// Am I a not Annotated Master or a screenshot?
			string footnotePrefix = diagram.Annotations.Any() ? prefixGen.GetPrefix() : null;

			//As it's set currently, we need Dummies when we generate screenshots from Masters as well
			List<RPAnnotation> dummyAnns = new List<RPAnnotation>();
			// dummyAnns is filled after the entry is created; the entry refers to the same list,
			// so it sees every annotation added below.
			anns.Add(new DiagramAnnotations(footnotePrefix, offset, diagram.Annotations, dummyAnns));

			foreach (var widget in diagram.Widgets)
			{
				// Each top-level widget contributes its annotations, or a dummy, followed by those
				// of its nested links, tree nodes, tables, cells and menus, keeping nested entries
				// directly after their top-level widget.
				AddWidgetAnns(diagram, widget, dummyAnns);
				foreach (RPWidget sub in widget.WidgetsDeep.Where(sub => sub is RPInlineLink || sub is RPTreeNode ||
				                                                          sub is RPTable || sub is RPTableCell || sub is RPMenu))
				{
					AddWidgetAnns(diagram, sub, dummyAnns);
				}

				// With first-use-only set, a master already in excludedMasters is not expanded
				// again; otherwise every instance is expanded.
				if (collapseMasterAnnsIntoPagesAnns && widget is RPMasterInstance master)
				{
					if (!firstMasterAnnsUseInPagesAnns || !excludedMasters.Contains(master.Master.PackageHandle))
					{
						excludedMasters.Add(master.Master.PackageHandle);
						GetAnnotationInfoHelper(anns, master.Master.Diagram, prefixGen, offset + widget.Rectangle.Location, excludedMasters);
					}
				}
			}
			
			//Now add dummy annotations for widgetless annotations (relative to this diagram only)
			dummyAnns.AddRange(diagram.Annotations.Where(ann => ann.Owner == null));
		}

		/// <summary>
		/// Adds the widget's annotations in diagram order, or a dummy when it has none, so every
		/// widget gets at least one entry for screenshots and ordering.
		/// </summary>
		private void AddWidgetAnns(RPDiagram diagram, RPWidget widget, List<RPAnnotation> anns)
		{
			bool retVal = false;
			foreach (RPAnnotation ann in diagram.Annotations.Where(a => a.Owner == widget))
			{
				retVal = true;
				anns.Add(ann);
			}

			if (!retVal) anns.Add(RPAnnotation.GetDummy(widget));
		}

		private IEnumerable<WidgetInfo> CreateWidgetInfoCollection(IEnumerable<RPWidget> widgets,
			bool includeRDOs, bool firstUseOnly, AxSet<RPPackageHandle> excludedMasters)
		{
			return CreateWidgetInfoCollectionHelper(widgets, includeRDOs, new PrefixGenerator(), 
				0, 0, null, firstUseOnly, new AxSet<RPPackageHandle>(excludedMasters));
		}

		private IEnumerable<WidgetInfo> CreateWidgetInfoCollectionHelper(IEnumerable<RPWidget> rpWidgets,
			bool includeRDOs, PrefixGenerator prefixGen, double x, double y, WidgetInfo parent,
			bool firstUseOnly, AxSet<RPPackageHandle> excludedMasters)
		{
			var sortedWidgetsList = new List<RPWidget>(rpWidgets);
			var flattened = new List<RPWidget>(sortedWidgetsList.FlattenWidgets(true,false,false,
				false,false,new AxSet<RPPackageHandle>()));

			bool prefixIsNeeded = false;
			foreach (RPWidget widget in flattened)
			{
				if (widget.FootnoteNumber >= 0) //No negative footnotes
				{
					prefixIsNeeded = true;
					break;
				}
			}

			string prefix = null;
			if (prefixIsNeeded)
				prefix = prefixGen.GetPrefix();

			foreach (var widget in sortedWidgetsList)
			{
				WidgetInfo curWidgetInfo = new WidgetInfo()
				{
					Footnote = CreateFootnote(prefix, widget),
					Prefix = prefix,
					RPWidgetReference = widget,
					XCoord = widget.Rectangle.X + x,
					YCoord = widget.Rectangle.Y + y,
					Height = widget.Rectangle.Height,
					Width = widget.Rectangle.Width,
					Parent = parent,
					Placed = widget.Placed
				};

				yield return curWidgetInfo;

				// always do children items on screenshots
				// but only screenshot unique master children
				if (widget.HasChildren)
				{
					prefixGen.FreezeCurrentPrefix = true;
					IEnumerable<WidgetInfo> children = CreateWidgetInfoCollectionHelper(widget.Widgets,
						includeRDOs, prefixGen, curWidgetInfo.XCoord, curWidgetInfo.YCoord, curWidgetInfo, 
						firstUseOnly, excludedMasters);

					//Copy results from inside the recursive call out (this is necessary since we have to NOT freeze prefix afterwards)
					foreach (WidgetInfo info in children)
					{
						//Copy tree nodes. Discard other widgets
						if (!(widget is RPTreeNode) || info.RPWidgetReference is RPTreeNode || 
						    info.RPWidgetReference is RPInlineLink)
						{
							yield return info;
						}
					}

					prefixGen.FreezeCurrentPrefix = false;
				}
			}

			//evaluate children of mastered items
			foreach (var widget in sortedWidgetsList)
			{
				if (includeRDOs && widget is RPMasterInstance masterWidget)
				{
					//If it's blank or a duplicate, skip it. It'll be fixed when it's not the first parse.
					if (masterWidget.Master != null)
					{
						if (!firstUseOnly || !excludedMasters.Contains(masterWidget.Master.PackageHandle))
						{
							RPRectangle masterBounds = masterWidget.Master.Diagram.BoundingRectangle;
							double xLoc = widget.Rectangle.X + x;
							double yLoc = widget.Rectangle.Y + y;

							switch (masterWidget.Mode)
							{
								case RPMasterMode.Placeholder:
									xLoc -= masterBounds.X;
									yLoc -= masterBounds.Y;
									break;

								case RPMasterMode.SameLocationAsImplemented:
									xLoc += masterWidget.Rectangle.X;
									yLoc += masterWidget.Rectangle.Y;
									break;
							}

							var children = CreateWidgetInfoCollectionHelper(masterWidget.Master.Diagram.Widgets, includeRDOs,
								prefixGen, xLoc, yLoc, parent,
								firstUseOnly, excludedMasters);


							foreach (WidgetInfo info in children)
							{
								yield return info;
							}

							excludedMasters.Add(masterWidget.Master.PackageHandle);
						}
					}
				}
			}
		}

		private static string CreateFootnote(String parentFootnote, RPWidget widget)
		{
			//Premature optimization is the root of all evil
			if (widget.FootnoteNumber < 0)
			{
				return null;
			}
			return $"{parentFootnote}{widget.FootnoteNumber}";
		}
		

		public static IEnumerable<RPPackageHandle> GetPackageIdsFromGuids(IEnumerable<Guid> vals)
		{
			foreach (Guid val in vals)
			{
				yield return new RPPackageHandle(val);
			}
		}

		private void CategorizeWidgets(IEnumerable<RPWidget> widgets,
			out List<RPDropDownList> dropDowns, out List<RPListbox> listBoxes, out List<RPMenu> menus,
			out List<RPDynamicPanel> panels, out List<RPRepeater> repeaters, out List<RPMasterInstance> masters)
		{
			dropDowns = new List<RPDropDownList>();
			listBoxes = new List<RPListbox>();
			menus = new List<RPMenu>();
			panels = new List<RPDynamicPanel>();
			repeaters = new List<RPRepeater>();
			masters = new List<RPMasterInstance>();

			foreach (RPWidget currWidget in widgets)
			{
				if (currWidget is RPDropDownList dropDown)
					dropDowns.Add(dropDown);
				else if (currWidget is RPListbox listBox)
					listBoxes.Add(listBox);
				else if (currWidget is RPMenu menu)
					menus.Add(menu);
				else if (currWidget is RPDynamicPanel panel)
					panels.Add(panel);
				else if (currWidget is RPRepeater repeater)
					repeaters.Add(repeater);
				else if (currWidget is RPMasterInstance m)
					masters.Add(m);
			}
		}

		private static void GetRootTreeNodeWidgets(IEnumerable<WidgetInfo> widgets, out List<WidgetInfo> rootTreeNodeWidgets)
		{
			rootTreeNodeWidgets = new List<WidgetInfo>();
			foreach (WidgetInfo info in widgets)
			{
				RPTreeNode treeNode = info.RPWidgetReference as RPTreeNode;
				if (treeNode != null && treeNode.IsRoot)
				{
					rootTreeNodeWidgets.Add(info);
				}
			}
		}

		private string GenerateImageFileName(string extension)
		{
			return IMG_LABEL + _ExternalFileCount++ + extension;
		}

		#endregion

		/// <summary>
		/// Hands out footnote prefixes: "" first, then "A", "B" … "Z", then "AA", "BB" … "ZZ", then
		/// "AAA". While frozen it keeps returning the current prefix.
		/// </summary>
		private class PrefixGenerator
		{
			private string _CurrentPrefix;

			public string GetPrefix()
			{
				if (FreezeCurrentPrefix) return _CurrentPrefix;
				
				// The first call yields the empty prefix, so the top diagram's footnotes stay
				// plain numbers.
				_CurrentPrefix = _CurrentPrefix == null ? "" : GetNextPrefix(_CurrentPrefix);

				return _CurrentPrefix;
			}

			private static string GetNextPrefix(string oldPrefix)
			{
				if (string.IsNullOrEmpty(oldPrefix))
				{
					return "A";
				}

				if (oldPrefix[0] != 'Z')
				{
					// The next letter repeated at the same length: "BB" becomes "CC".
					return new string((char) (oldPrefix[0] + 1), oldPrefix.Length);
				}
				return new string('A', oldPrefix.Length + 1);
			}

			public bool FreezeCurrentPrefix { get; set; }
		}

		public class WidgetInfo
		{
			public string Prefix { get; set; } = "";
			public string Footnote { get; set; }
			public RPWidget RPWidgetReference { get; set; }
			public double XCoord { get; set; }
			public double YCoord { get; set; }
			public double Width { get; set; }
			public double Height { get; set; }
			public WidgetInfo Parent { get; set; }
			public bool Placed { get; set; } = true;
		}

		/// <summary>
		/// One annotation within its diagram's annotation group, giving its prefixed footnote and
		/// its position on the screenshot.
		/// </summary>
		public class AnnInfo
		{
			public RPAnnotation Ann {get;}
			public DiagramAnnotations Info { get; }
			/// <summary>
			/// Example: prefix "A" and footnote "3" give "A3"; an annotation without a footnote
			/// gives "".
			/// </summary>
			public string Footnote => !StringAdditions.IsNullOrEmpty(Ann.Footnote) ? Info.Prefix + Ann.Footnote : "";
			public RPWidget RootWidget { get; }

			public AnnInfo(RPAnnotation ann, DiagramAnnotations info)
			{
				Ann = ann;
				Info = info;
				// The outermost widget above the owner, or null for a floating annotation.
				RootWidget = GetRoot(Ann.Owner);
			}

			private static RPWidget GetRoot(RPWidget widget)
			{
				if (widget != null)
				{
					if (!(widget.Parent is RPWidget parent))
						return widget;
					return GetRoot(parent);
				}

				return null;
			}

			/// <summary>
			/// Offset within the root widget, plus the root's location, plus the group's
			/// master-instance offset; it reads the owner, so floating annotations have no
			/// location.
			/// </summary>
			public Point Location => Ann.Owner.OffsetFrom(RootWidget) + RootWidget.Rectangle.Location + Info.Offset;

			public double X => Location.X;
			public double Y => Location.Y;
		}

		/// <summary>
		/// Annotations of one diagram, or one expanded master, together with its footnote prefix
		/// and its offset on the page screenshot.
		/// </summary>
		public class DiagramAnnotations
		{
			public string Prefix { get; }
			public Point Offset { get; }
			/// <summary>
			/// The diagram's own annotations, used when only annotated widgets are wanted.
			/// </summary>
			public List<RPAnnotation> Anns { get; }
			/// <summary>
			/// Annotations with a dummy for each widget lacking one and floating annotations at the
			/// end; used for screenshots, ordering and column checks.
			/// </summary>
			public List<RPAnnotation> AnnsWithDummy { get; }
			public bool Any => AnnsWithDummy.Any();

			public IEnumerable<AnnInfo> AnnInfosWithDummy => AnnsWithDummy.Select(ann => new AnnInfo(ann, this));

			public DiagramAnnotations(string prefix, Point offset, List<RPAnnotation> anns, List<RPAnnotation> annsWithDummy)
			{
				Prefix = prefix;
				Offset = offset;
				Anns = anns;
				AnnsWithDummy = annsWithDummy;
			}
		}
	}
}
