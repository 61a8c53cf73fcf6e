/*
 * Writes up to two tab-separated text reports from a document: a page report with one row per
 * selected page and component, and an object report with one row per annotation or widget found on
 * those pages and components. Generate reads the configuration, deletes old output files, works
 * out which page and component ids to include, then runs each enabled report and opens the
 * results. Both reports build their whole text in memory and load one package at a time inside its
 * own autorelease scope. Each package is disposed after its rows are written, and the text is
 * finally written as UTF-16 to the configured path. The column list comes from the selected
 * entries in the configuration, and every cell passes through GetCsvEntry for quoting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Quaratia.DocumentModel;
using Quaratia.DocumentModel.Generators;
using Quaratia.DocumentModel.Saving;
using Quaratia.DocumentModel.SpecGen;
using Quaratia.DocumentModel.Objects;
using Quaratia.GarbageCollection;
using Quaratia.Generators.Utils;
using Quaratia.International;
using Quaratia.Linq;
using Quaratia.Platform;
using Quaratia.Platform.ObjectPersistanceContext;
using Page = Quaratia.DocumentModel.Page;

namespace Quaratia.Generators.Generators {
    using Quaratia.Utils;

    public partial class CsvAnnotationReportGenerator {
        /// <summary>
        /// Set at the start of each Generate call and read by every instance helper; those helpers
        /// assume Generate has already set it to a non-null value.
        /// </summary>
        private CsvAnnotationReportGeneratorConfiguration _GeneratorConfiguration;

        public bool Generate(GeneratorConfiguration config, DocumentFile file) {
            // Null or any other configuration type makes the cast yield null, and the method
            // returns false without touching any file.
            _GeneratorConfiguration = config as CsvAnnotationReportGeneratorConfiguration;
            if (_GeneratorConfiguration == null) {
                return false;
            }

            // Existing outputs are deleted before any work starts, so a file held open by another
            // application is reported up front and nothing is generated.
            if (_GeneratorConfiguration.GeneratePageReport) {
                try {
                    if (File.Exists(_GeneratorConfiguration.PageReportPath)) {
                        File.Delete(_GeneratorConfiguration.PageReportPath);
                    }
                }
                catch {
                    AxPlatform.ShowError(Local.GetString("There was a problem accessing the destination file: {0}\n\nPlease be sure it is not being used by another application.", _GeneratorConfiguration.PageReportPath));
                    return false;
                }
            }
            if (_GeneratorConfiguration.GenerateObjectReport) {
                try {
                    if (File.Exists(_GeneratorConfiguration.ObjectReportPath)) {
                        File.Delete(_GeneratorConfiguration.ObjectReportPath);
                    }
                }
                catch {
                    AxPlatform.ShowError(Local.GetString("There was a problem accessing the destination file: {0}\n\nPlease be sure it is not being used by another application.", _GeneratorConfiguration.ObjectReportPath));
                    return false;
                }
            }

            // Unnamed dynamic panels are numbered by their position in this static list, so
            // clearing it here makes that numbering restart at 1 on each run.
            AnnInfo.UnnamedPanels.Clear();
            var pageIds = GetPageIdsToGenerate();
            // Takes the page id list because the used-components filter follows references out of
            // those pages.
            var masterIds = GetMasterIdsToGenerate(pageIds, file);

            // Any exception from either report ends the run with a generic message; a page report
            // already written stays on disk if the object report then fails.
            try {
                if (_GeneratorConfiguration.GeneratePageReport) {
                    GeneratePageReport(file, pageIds, masterIds);
                }
                if (_GeneratorConfiguration.GenerateObjectReport) {
                    GenerateObjectReport(file, pageIds, masterIds);
                }
            }
            catch {
                AxPlatform.Services.ShowMessageBox(Local.GetString("There was a problem generating the reports.\nPlease try again or contact support@quaratia.com."), Local.GetString("Error"), AxMessageBoxButtons.OK, AxMessageBoxIcon.Error);
                return false;
            }

            // A failure to open a finished report is ignored; the reports were written, so the
            // method still returns true.
            try {
                if (_GeneratorConfiguration.GeneratePageReport) {
                    AxPlatform.Services.ShowUrlInDefaultBrowser(_GeneratorConfiguration.PageReportPath);
                }
                if (_GeneratorConfiguration.GenerateObjectReport) {
                    AxPlatform.Services.ShowUrlInDefaultBrowser(_GeneratorConfiguration.ObjectReportPath);
                }
            }
            catch { }

            return true;
        }

        /// <summary>
        /// Writes a header row, then one row per page id, then one row per component id; the row
        /// number restarts at 1 for components, so a page and a component can both be number 1.
        /// </summary>
        private void GeneratePageReport(DocumentFile file, Guid[] pageIds, Guid[] masterIds) {
            var reportPath = _GeneratorConfiguration.PageReportPath;
            var stringWriter = new StringWriter();
            var colIndex = 0;
            var columns = GetPageAnnotationFields();

            foreach (var col in columns) {
                if (colIndex != 0) {
                    stringWriter.Write("\t");
                }
                stringWriter.Write(GetCsvEntry((string) col));
                colIndex++;
            }

            stringWriter.Write("\r\n");

            // When an entry's Package is null, a row is still written from the package info alone,
            // with empty annotation and interaction cells.
            var pageEntries = new PackageEnumerable(file, pageIds);

            var i = 1;
            foreach (var packageEntry in pageEntries) {
                // Each package is loaded, reported and disposed inside its own pool scope, so the
                // objects of only one package are held at a time.
                using (AxPlatform.Services.TrapAutoreleasePool(GCLevel.RootReference)) {
                    var info = _GeneratorConfiguration.ParentDocument.GetPackageInfo(packageEntry.PackageId);
                    if (packageEntry.Package == null) {
                        GeneratePageReportForPageFragment(stringWriter, info, null, columns, i);
                    }
                    else {
                        var page = (Page)packageEntry.Package;
                        GeneratePageReportForPageFragment(stringWriter, info, page, columns, i);
                        // Dependent packages are disposed before the page itself.
                        page.DisposeDependentPackages();
                        page.Dispose();
                    }
                    i++;
                }
            }

            var masterEntries = new PackageEnumerable(file, masterIds);

            i = 1;
            foreach (var packageEntry in masterEntries) {
                using (AxPlatform.Services.TrapAutoreleasePool(GCLevel.RootReference)) {
                    var info = _GeneratorConfiguration.ParentDocument.GetPackageInfo(packageEntry.PackageId);
                    if (packageEntry.Package == null) {
                        GeneratePageReportForPageFragment(stringWriter, info, null, columns, i);
                    }
                    else {
                        var master = (PageFragment)packageEntry.Package;
                        GeneratePageReportForPageFragment(stringWriter, info, master, columns, i);
                        master.DisposeDependentPackages();
                        master.Dispose();
                    }
                    i++;
                }
            }

            // File.Create overwrites any file at the path; Encoding.Unicode writes UTF-16
            // little-endian with a byte order mark.
            using var streamWriter = new StreamWriter(File.Create(reportPath), Encoding.Unicode);

            streamWriter.Write(stringWriter.ToString());

            streamWriter.Close();
        }

        /// <summary>
        /// Returns the text of each selected notes option in configuration order; this order fixes
        /// the header and the column order of every row.
        /// </summary>
        private ArrayList GetPageAnnotationFields() {
            var allAnnotationRelatedFields = new ArrayList();

            foreach (SelectObject option in _GeneratorConfiguration.NotesPropertyNameSelectObjects) {
                if (option.Selected) {
                    allAnnotationRelatedFields.Add(option.TextValue);
                }
            }

            return allAnnotationRelatedFields;
        }

        /// <summary>
        /// Matches each column name against localized labels, so the names must come from the same
        /// localized strings; a name that matches none is read as a page annotation property.
        /// Example: columns [Page/Component name, Status] for a page named Home give "Home", a tab,
        /// then the page's Status text, or an empty cell when p is null.
        /// </summary>
        private void GeneratePageReportForPageFragment(StringWriter s, PackageInfo info, PageFragment p, ArrayList columns, int number) {
            var index = 0;

            foreach (var col in columns) {
                var field = (string) col;
                if (index != 0) {
                    s.Write("\t");
                }
                index++;

                // page/master id
                if (field.Equals(Local.GetString("Page/Component Id"))) {
                    s.Write(GetCsvEntry(info.PackageId.ToString("N")));
                }
                // page or master entry
                else if (field.Equals(Local.GetString("Page/Component"))) {
                    // Only the component type name gives the component label; every other package
                    // type is labeled as a page.
                    s.Write(info.PackageTypeName == "Quaratia:Master" ? GetCsvEntry(Local.GetString("Component")) : GetCsvEntry(Local.GetString("Page")));
                }
                // page/master name
                else if (field.Equals(Local.GetString("Page/Component name"))) {
                    s.Write(GetCsvEntry(info.PackageName));
                }
                // page/master number
                else if (field.Equals(Local.GetString("Page/Component number"))) {
                    s.Write(GetCsvEntry(number.ToString()));
                }
                // master behavior
                else if (field.Equals(Local.GetString("Component behavior"))) {
                    if (info.PackageTypeName == "Quaratia:Master") {
                        // The cast assumes that an info with the component type name is a
                        // MasterPackageInfo.
                        var masterInfo = (MasterPackageInfo) info;
                        if (masterInfo.Mode == MasterMode.Normal) {
                            s.Write(GetCsvEntry(Local.GetString("Normal")));
                        }
                        else if (masterInfo.Mode == MasterMode.Background) {
                            s.Write(GetCsvEntry(Local.GetString("Background")));
                        }
                        else if (masterInfo.Mode == MasterMode.CustomWidget) {
                            s.Write(GetCsvEntry(Local.GetString("Custom widget")));
                        }
                        else {
                            s.Write(GetCsvEntry(Local.GetString("Unknown")));
                        }
                    }
                    else {
                        s.Write(GetCsvEntry(""));
                    }
                }
                else if (field.Equals(Local.GetString("Interactions"))) {
                    s.Write(p != null ? GetCsvEntry(GetLinkDescription(p.IxMap)) : GetCsvEntry(""));
                }
                // page property
                else {
                    s.Write(p != null ? GetCsvEntry(p.Annotation.GetPropertyTextValue(field)) : GetCsvEntry(""));
                }
            }

            s.Write("\r\n");
        }

        /// <summary>
        /// Generates the object report.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="pageIds">The page ids.</param>
        /// <param name="masterIds">The master ids.</param>
        private void GenerateObjectReport(DocumentFile file, Guid[] pageIds, Guid[] masterIds) {
            var reportPath = _GeneratorConfiguration.ObjectReportPath;
            var stringWriter = new StringWriter();
            var colIndex = 0;
            // These columns come from the annotation option list, which is separate from the notes
            // list used by the page report.
            var columns = GetObjectAnnotationFields();

            foreach (var col in columns) {
                if (colIndex != 0) {
                    stringWriter.Write("\t");
                }
                stringWriter.Write(GetCsvEntry((string) col));
                colIndex++;
            }
            
            stringWriter.Write("\r\n");

            var pageEntries = new PackageEnumerable(file, pageIds);
            foreach (var packageEntry in pageEntries) {
                using (AxPlatform.Services.TrapAutoreleasePool(GCLevel.RootReference)) {
                    // A package whose Package is null adds no rows here, unlike in the page
                    // report, which still writes a row for it.
                    if (packageEntry.Package != null) {
                        var page = (Page)packageEntry.Package;
                        GenerateObjectReportForPageFragment(stringWriter, page, columns);
                        page.DisposeDependentPackages();
                        page.Dispose();
                    }
                }
            }

            var masterEntries = new PackageEnumerable(file, masterIds);
            foreach (var packageEntry in masterEntries) {
                using (AxPlatform.Services.TrapAutoreleasePool(GCLevel.RootReference)) {
                    if (packageEntry.Package != null) {
                        var master = (PageFragment)packageEntry.Package;
                        GenerateObjectReportForPageFragment(stringWriter, master, columns);
                        master.DisposeDependentPackages();
                        master.Dispose();
                    }
                }
            }

            using var streamWriter = new StreamWriter(File.Create(reportPath), Encoding.Unicode);

            streamWriter.Write(stringWriter.ToString());
            streamWriter.Close();
        }

        /// <summary>
        /// Lazily yields the entries for one page or component. With OnlyWidgetsWithFootnotes set,
        /// only annotations are produced, in the diagram's annotation order. Otherwise it yields
        /// the main diagram's objects in reading order, then the objects of every dynamic panel
        /// state, then the annotations that have no owner assigned.
        /// </summary>
        private IEnumerable<AnnInfo> GetOrderedAnnInfos(PageFragment frag) {
            if (_GeneratorConfiguration.OnlyWidgetsWithFootnotes) {
                // if we are only including objects with annotations, then don't bother iterating through the document tree.
                // we can just do a save iteration over the annotations in the tree.
                foreach (var ann in frag.Diagram.Annotations) {
                    yield return new AnnInfo(ann, frag);
                }
            }
            else {
                foreach (var info in GetDiagramAnnInfos(frag.Diagram, frag)) {
                    yield return info;
                }

                // Each panel state is sorted and walked the same way as the main diagram, and all
                // states of one panel come before those of the next panel.
                foreach (var info in frag.Diagram.ObjectsOfType<DynamicPanel>(true, false).SelectMany(panel => panel.PanelDiagrams).SelectMany(state => GetDiagramAnnInfos(state, frag))) {
                    yield return info;
                }

                // Annotations not tied to any widget come last, because no walk over objects
                // reaches them.
                foreach (Annotation ann in frag.Diagram.Annotations.Where(ann => !ann.OwnerAssigned)) {
                    yield return new AnnInfo(ann, frag);
                }
            }
        }

        /// <summary>
        /// Traverses down the document tree from the given object into its children,
        /// producing a set of AnnInfo objects as it goes.
        /// 
        /// Note that each object is guaranteed to appear in the output, regardless
        /// of the output configuration settings. This is required in order to allow
        /// the generator to correctly scope notes.
        /// </summary>
        private static IEnumerable<AnnInfo> GetObjAnnInfos(DiagramObject obj, PageFragment frag)
        {
            // Records whether any annotation matched, so the object gets a placeholder entry when
            // none did.
            var anyAnnotations = false;

            // find all annotations for this object
            foreach (var ann in frag.Diagram.Annotations.Where(a => a.OwnerId == obj.UniqueIdentifier))
            {
                yield return new AnnInfo(ann, frag);
                anyAnnotations = true;
            }

            // if there are no annotations for this object, we need to yield nothing but the object itself, so that the
            // scoping algorithm knows that this object exists, and can thereby tell it has no annotations.
            if (!anyAnnotations)
            {
                // A placeholder has a null Ann and an empty Footnote, so its annotation property
                // columns stay empty.
                yield return new AnnInfo(obj);
            }

            // ok, now we've delt with this single object. if it has children of any kind,
            // recurse over them as well.
            if (obj is IDiagramObjectContainer container)
            {
                // Only children of these five types are recursed into; other children of a
                // container get no entries of their own.
                foreach (var info in container.DiagramObjects.Where(sub => sub is InlineLink || sub is TreeNodeObject || sub is Table || sub is TableCell || sub is MenuObject)
                                              .SelectMany(sub => GetObjAnnInfos(sub, frag)))
                {
                    yield return info;
                }
            }
        }

        private static IEnumerable<AnnInfo> GetDiagramAnnInfos(Diagram diagram, PageFragment frag)
        {
            // Reading order puts smaller Y first and, on equal Y, smaller X first. Example:
            // objects at (10, 5), (3, 5) and (0, 2) come out as (0, 2), (3, 5), (10, 5).
            var sub = diagram.DiagramObjects.ToListSorted((first, second) => first.Y < second.Y ? -1 : first.Y == second.Y ? (int)(first.X - second.X) : 1);
            foreach (var info in sub.SelectMany(obj => GetObjAnnInfos(obj, frag)))
            {
                yield return info;
            }
        }

        /// <summary>
        /// A helper structure for storing information about which annotation
        /// is attached to which widget. We store the package ID here too because
        /// the package the annotation belongs to is not necessarily the same as
        /// the one containing the owner object, because of the way that custom
        /// widget states are saved.
        /// </summary>
        public class AnnInfo
        {
            public Annotation Ann { get; }
            public DiagramObject Obj { get; }
            public string Footnote { get; }
            /// <summary>
            /// The package the entry is reported under: the fragment passed in for the annotation
            /// constructor, and the object's root owner for the object constructor.
            /// </summary>
            private PackageObject _Frag;

            public AnnInfo(Annotation ann, PageFragment frag) 
            {
                Ann = ann;
                _Frag = frag;
                // An annotation with no owner leaves Obj null, so the object columns are empty and
                // PackageName and PackageId fall back to the fragment.
                if (Ann.OwnerId != Guid.Empty) {
                    Obj = frag.DiagramObjects.GetObjectById(Ann.OwnerId, true, true, false);
                }
                // The footnote text comes from the fragment's annotation tree and fills both
                // number columns.
                Footnote = frag.Diagram.AnnTree.GetFootnote(Ann);
            }

            public AnnInfo(DiagramObject obj)
            {
                Obj = obj;
                Footnote = "";
                _Frag = Obj.RootOwner;
            }

            /// <summary>
            /// Shared by all instances and kept across calls; Generate clears it before each run.
            /// </summary>
            internal static readonly List<DynamicPanel> UnnamedPanels = new List<DynamicPanel>();

            public string PackageName {
                get {
                    var panelDiagram = ParentPanel();
                    // For an object inside a panel state, the name joins the fragment's string
                    // form (not its Name), the panel name and the state name with " - ".
                    return panelDiagram == null ? _Frag.Name : $"{_Frag} - {PanelName(panelDiagram.ParentPanel)} - {panelDiagram.Name}";
                }
            }

            public string PackageId {
                get {
                    var panelDiagram = ParentPanel();
                    // Example: inside a panel state this gives "<fragment id> - <state id>", each
                    // written as 32 hex digits without hyphens by the "N" format.
                    return panelDiagram == null ? _Frag.PackageId.ToString("N") : _Frag.PackageId.ToString("N") + " - " + panelDiagram.PackageId.ToString("N");
                }
            }

            /// <summary>
            /// Walks up from the object's diagram through nested sub-diagrams and stops at the
            /// first panel state. Returns null when there is no object or when the walk reaches any
            /// other diagram type.
            /// </summary>
            private PanelDiagram ParentPanel() {
                var theParentDiagram = Obj?.ParentDiagram;
                while (theParentDiagram != null) {
                    if (theParentDiagram is PanelDiagram panelDiagram) {
                        return panelDiagram;
                    }

                    if (theParentDiagram is SubDiagram subDiagram) {
                        theParentDiagram = subDiagram.ParentDiagram;
                    }
                    else {
                        theParentDiagram = null;
                    }
                }
                return null;
            }

            private string PanelName(DynamicPanel panel) {
                // Any() on the string is true for a non-empty name.
                if (panel.Name.Any()) {
                    return panel.Name;
                }
                if (!UnnamedPanels.Contains(panel)) {
                    UnnamedPanels.Add(panel);
                }
                // The number is the panel's 1-based position in first-seen order, so the second
                // distinct unnamed panel met becomes "Dynamic Panel 2".
                return $"Dynamic Panel {UnnamedPanels.IndexOf(panel) + 1}";
            }
        }

        private void GenerateObjectReportForPageFragment(StringWriter s, PageFragment p, ArrayList columns) {
            GenerateObjectReportForAnnLinkList(s, GetOrderedAnnInfos(p), columns);
        }

        /// <summary>
        /// Builds all rows into one string and writes it only if at least one cell held a non-empty
        /// value; a fragment whose cells are all empty adds nothing, not even blank lines.
        /// </summary>
        private void GenerateObjectReportForAnnLinkList(StringWriter s, IEnumerable<AnnInfo> annInfos, ArrayList columns) {
            var line = "";
            var empty = true;

            foreach (var ai in annInfos) {
                var index = 0;

                foreach (var col in columns) {
                    if (index++ != 0) {
                        line += "\t";
                    }

                    // Column names that map to a special field are filled from the entry or its
                    // object; every other name is read as an annotation property, which is empty
                    // for placeholder entries.
                    switch (SpecGenConstant.GetEnumFromFriendlyName((string) col)) {
                        case AnnotationTableSpecialField.FieldObjectID:
                            AppendCsvVal(ai.Obj?.UniqueIdentifier.ToString("N"), ref line, ref empty);
                            break;
                        case AnnotationTableSpecialField.FieldPackageID:
                            AppendCsvVal(ai.PackageId, ref line, ref empty);
                            break;
                        case AnnotationTableSpecialField.FieldPackageName:
                            AppendCsvVal(ai.PackageName, ref line, ref empty);
                            break;
                        case AnnotationTableSpecialField.FieldAnnotationNumber:
                        // Both number fields show the same footnote text.
                        case AnnotationTableSpecialField.FieldNumber:
                            AppendCsvVal(ai.Footnote, ref line, ref empty);
                            break;
                        case AnnotationTableSpecialField.FieldName:
                            AppendCsvVal(ai?.Obj?.Name, ref line, ref empty);
                            break;
                        case AnnotationTableSpecialField.FieldInteraction:
                            AppendCsvVal(GetLinkDescription(ai?.Obj?.IxMap), ref line, ref empty);
                            break;
                        case AnnotationTableSpecialField.FieldLabel:
                            AppendCsvVal(ai?.Obj?.Text, ref line, ref empty);
                            break;
                        case AnnotationTableSpecialField.FieldToolTip:
                            AppendCsvVal(ai?.Obj?.ToolTip, ref line, ref empty);
                            break;
                        case AnnotationTableSpecialField.FieldListOption:
                            AppendCsvVal(GetListOptionsDescription(ai.Obj), ref line, ref empty);
                            break;
                        case AnnotationTableSpecialField.FieldLocationAndSize:
                            // A null object gives an empty cell here, because
                            // GetLocationAndSizeDescription returns "" for null.
                            AppendCsvVal(GetLocationAndSizeDescription(ai.Obj), ref line, ref empty);
                            break;
                        default:
                            AppendCsvVal(ai.Ann?.GetPropertyTextValue((string)col), ref line, ref empty);
                            break;
                    }
                }

                line += "\r\n";
            }

            if (!empty) {
                s.Write(line);
            }
        }

        /// <summary>
        /// Returns null when there is no interaction map.
        /// </summary>
        private static string GetLinkDescription(IxTreeMap imap)
        {
            return imap?.GetFullTreeMapDescription();
        }

        private static string GetLocationAndSizeDescription(DiagramObject obj)
        {
            // Example: an object at X 10, Y 20 that is 100 wide and 40 high gives "10, 20; 100,
            // 40".
            return obj == null ? "" : $"{obj.X}, {obj.Y}; {obj.Width}, {obj.Height}";
        }

        private ArrayList GetObjectAnnotationFields() {
            var allAnnotationRelatedFields = new ArrayList();

            foreach (SelectObject option in _GeneratorConfiguration.AnnotationPropertyNameSelectObjects) {
                if (option.Selected) {
                    allAnnotationRelatedFields.Add(option.TextValue);
                }
            }

            return allAnnotationRelatedFields;
        }

        /// <summary>
        /// Returns either all pages in the document's depth-first order or the configured selection
        /// in its stored order.
        /// </summary>
        private Guid[] GetPageIdsToGenerate() {
            return _GeneratorConfiguration.GenerateAllPages
                       ? _GeneratorConfiguration.CurrentDocument.DepthFirstPagePackageIdList
                       : _GeneratorConfiguration.PageIdsToGenerate.ToArray();
        }

        /// <summary>
        /// Gets the master ids to generate.
        /// </summary>
        /// <param name="pageIds">The page ids.</param>
        /// <param name="file">The file.</param>
        private Guid[] GetMasterIdsToGenerate(Guid[] pageIds, DocumentFile file) {
            // Starts from all components in depth-first order or from the configured selection,
            // then narrows the list with the two filters below.
            var allMasters = _GeneratorConfiguration.GenerateAllMasters
                                 ? _GeneratorConfiguration.CurrentDocument.DepthFirstMasterPackageIdList
                                 : _GeneratorConfiguration.MasterIdsToGenerate.ToArray();

            // Collects every component reachable from the selected pages, then keeps only those in
            // allMasters, so the result follows allMasters' order rather than the order in which
            // components were found.
            if (_GeneratorConfiguration.OnlyGenerateUsedMasters) {
                var usedMasters = new ArrayList();
                foreach (var pageId in pageIds) {
                    AddUsedMasters(usedMasters, pageId, file);
                }

                var usedAll = new ArrayList();
                foreach (var masterId in allMasters) {
                    if (usedMasters.Contains(masterId)) {
                        usedAll.Add(masterId);
                    }
                }

                allMasters = (Guid[]) usedAll.ToArray(typeof (Guid));
            }

            // Custom widget components are dropped unless they are included; this reads each id's
            // package info from the file's document.
            if (!_GeneratorConfiguration.IncludeCustomWidgetMasters) {
                var nonCustomWidgetMasters = new ArrayList();
                foreach (var masterId in allMasters) {
                    var master = (MasterPackageInfo) file.Document.GetPackageInfo(masterId);
                    if (master.Mode != MasterMode.CustomWidget) {
                        nonCustomWidgetMasters.Add(masterId);
                    }
                }

                allMasters = (Guid[]) nonCustomWidgetMasters.ToArray(typeof (Guid));
            }

            return allMasters;
        }

        /// <summary>
        /// Adds the used masters.
        /// </summary>
        /// <param name="usedMasters">The used masters.</param>
        /// <param name="pkgId">The package id.</param>
        /// <param name="file">The file.</param>
        private void AddUsedMasters(ArrayList usedMasters, Guid pkgId, DocumentFile file) {
            // Recurses into each newly found component so that nested components also count as
            // used, and the Contains check stops repeats and cycles. Example: page uses A, A uses
            // B, B uses A, which gives A, then B, and the loop ends.
            foreach (var pId in file.Document.GetPackageInfo(pkgId).GetLoadedPackageIds(true, false)) {
                if (file.Document.GetPackageInfo(pId).PackageTypeName == "Quaratia:Master" &&
                    !usedMasters.Contains(pId)) {
                    usedMasters.Add(pId);
                    AddUsedMasters(usedMasters, pId, file);
                }
            }
        }

        private void AppendCsvVal(string val, ref string s, ref bool empty)
        {
            // empty stays true only while every value so far has been null or empty.
            empty &= val.IsNullOrEmpty();
            s += GetCsvEntry(val ?? "");
        }

        /// <summary>
        /// Quotes a value that contains a comma, CR, LF, tab or double quote, doubling any inner
        /// quotes and removing CRs; other values pass through unchanged. Example: 5" wide,red
        /// becomes "5"" wide,red" with enclosing quotes.
        /// </summary>
        private string GetCsvEntry(string val) {
            // enclose anything that contains a comma, 
            // newline or linefeed in double quotes.
            if (val.IndexOf(",") > -1 || val.IndexOf("\n") > -1 || val.IndexOf("\r") > -1 || val.Contains("\t") || val.Contains("\"")) {
                return "\"" + val.Replace("\"", "\"\"").Replace("\r", "") + "\"";
            }
            return val;
        }
    }
}
