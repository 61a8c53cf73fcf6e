/*
 * Settings for the CSV annotation reports. The page report and the object report each have an
 * enable flag, an output path and a list of selectable column names. Pages and masters are chosen
 * through the generate-all flags or through id lists, with extra master filters. The source
 * document comes from the base class.
 */
using System;
using System.Collections.Generic;
using Quaratia.DocumentModel.SpecGen;

namespace Quaratia.DocumentModel.Generators
{
	public class CsvAnnotationReportGeneratorConfiguration : GeneratorConfiguration
	{
		public bool GeneratePageReport { get; set; }
		public string PageReportPath { get; set; }
		public List<SelectObject> NotesPropertyNameSelectObjects { get; } = new List<SelectObject>();
		public bool GenerateObjectReport { get; set; }
		public string ObjectReportPath { get; set; }
		public List<SelectObject> AnnotationPropertyNameSelectObjects { get; } = new List<SelectObject>();
		public bool OnlyWidgetsWithFootnotes { get; set; }
		public bool GenerateAllPages { get; set; }
		public List<Guid> PageIdsToGenerate { get; } = new List<Guid>();
		public bool GenerateAllMasters { get; set; }
		public List<Guid> MasterIdsToGenerate { get; } = new List<Guid>();
		public bool OnlyGenerateUsedMasters { get; set; }
		public bool IncludeCustomWidgetMasters { get; set; }
	}
}
