/*
 * Names four relation kinds: image, hyperlink, numbering and RTF.
 */
namespace Quaratia.Generators.FormattedDocument.Generators.DocxGenerator
{
    public enum RelationType
    {
        Image,
        Hyperlink,
        Numbering,
        RTF
    }
}
