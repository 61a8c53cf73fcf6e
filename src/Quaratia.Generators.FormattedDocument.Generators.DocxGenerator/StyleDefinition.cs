/*
 * Plain holder for a style's name, id and type; the empty constructor allows creation with
 * property initializers.
 */
namespace Quaratia.Generators.FormattedDocument.Generators.DocxGenerator
{
    public class StyleDefinition
    {
        public StyleDefinition() {}

        public StyleDefinition(string name, string id, string type)
        {
            Name = name;
            Id = id;
            Type = type;
        }

        public string Name { get; set; }
        public string Id { get; set; }
        public string Type { get; set; }
    }
}
