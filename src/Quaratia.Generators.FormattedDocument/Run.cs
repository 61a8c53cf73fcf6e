/*
 * An inline text run; its text can be replaced after construction.
 */
namespace Quaratia.Generators.FormattedDocument
{
	public class Run : InlineElement
	{
		public Run(string text)
		{
			Text = text;
		}

		public string Text { get; set; }
	}
}
