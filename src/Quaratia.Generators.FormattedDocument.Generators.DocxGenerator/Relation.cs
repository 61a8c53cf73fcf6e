/*
 * Holds one relationship entry: its id, target path and kind. GetTypeString indexes the name table
 * by the enum's integer value, so the table must follow RelationType's declaration order; a value
 * outside 0 to 3 throws IndexOutOfRangeException.
 */
namespace Quaratia.Generators.FormattedDocument.Generators.DocxGenerator
{
    public class Relation
    {
        private static readonly string[] _TypeOutputStrings = {
                                                                 "image", 
                                                                 "hyperlink", 
                                                                 "numbering",
                                                                 "aFChunk"
                                                         };

        public string ID { get; set; }

        public string Path { get; set; }

        public RelationType RelationType { get; set; }

        public string GetTypeString()
        {
            return _TypeOutputStrings[(int) RelationType];
        }
    }
}
