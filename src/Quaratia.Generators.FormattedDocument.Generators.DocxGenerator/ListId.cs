/*
 * Hands out list ids from one static counter shared by all lists, each marked as either bullet or
 * numbered. Set InitializeIdNumberCounter first; e.g. after setting it to 5, a bullet list gets 5
 * and the next numbered list gets 6.
 */
namespace Quaratia.Generators.FormattedDocument.Generators.DocxGenerator
{
    public class ListId
    {
        private static int _IdNumberCounter;

        public static int InitializeIdNumberCounter
        {
            set { _IdNumberCounter = value; }
        }

        public int IdNumber { get; }

        public bool Bullet { get; }

        public bool Numbered { get; }

        public static ListId CreateBulletListId()
        {
            return new ListId(_IdNumberCounter++, true);
        }

        public static ListId CreateNumberedListId()
        {
            return new ListId(_IdNumberCounter++, false);
        }

        private ListId(int id, bool isBullet)
        {
            IdNumber = id;
            Bullet = isBullet;
            Numbered = !isBullet;
        }
    }
}
