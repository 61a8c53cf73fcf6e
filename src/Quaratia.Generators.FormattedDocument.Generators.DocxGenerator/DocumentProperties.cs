/*
 * Page size and margin values read from the section after the insertion marker and handed to the
 * document writer.
 */
namespace Quaratia.Generators.FormattedDocument.Generators.DocxGenerator
{
    public class DocumentProperties
    {
        public bool Landscape { get; set; }
        /// <summary>
        /// -1 marks a value not found in the document, since only attributes that are present
        /// overwrite it.
        /// </summary>
        public int Height { get; set; } = -1;
        public int Width { get; set; } = -1;
        public int RightMargin { get; set; } = -1;
        public int LeftMargin { get; set; } = -1;
        public int TopMargin { get; set; } = -1;
        public int BottomMargin { get; set; } = -1;
        public int Header { get; set; } = -1;
        public int Footer { get; set; } = -1;
        public int Gutter { get; set; } = -1;
    }
}
