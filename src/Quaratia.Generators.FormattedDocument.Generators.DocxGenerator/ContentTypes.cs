/*
 * Boolean flags recording which kinds of content a generated document part holds, read back from
 * the document XML writer.
 */
namespace Quaratia.Generators.FormattedDocument.Generators.DocxGenerator
{
    public class ContentTypes
    {
        public bool ContainsJpeg { get; set; }
        public bool ContainsNumbering { get; set; }
        public bool ContainsPng { get; set; }
        public bool ContainsBmp { get; set; }
        public bool ContainsStyles { get; set; }
        public bool ContainsRTF { get; set; }
    }
}
