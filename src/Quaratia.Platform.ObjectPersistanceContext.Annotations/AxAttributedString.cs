/*
 * Holds text as styled runs and converts them into formatted paragraphs, starting a new paragraph
 * at each line break. Runs without line breaks go into the same paragraph as the run before them.
 * ToString joins the run texts and drops their styles.
 */
using System.Collections.Generic;
using System.Text;
using Quaratia.Generators.FormattedDocument;
using Quaratia.Generators.FormattedDocument.SpecModel;

namespace Quaratia.Platform.ObjectPersistanceContext.Annotations
{
	public class AxAttributedString
	{
		private readonly List<KeyValuePair<string, StylePropertySet>> _Runs = new List<KeyValuePair<string, StylePropertySet>>();

		/// <summary>
		/// Starts with the given text as one run that has an empty style set.
		/// </summary>
		public AxAttributedString(string text)
		{
			Append(text, new StylePropertySet());
		}

		public void Append(string text, StylePropertySet style)
		{
			_Runs.Add(new KeyValuePair<string, StylePropertySet>(text, style));
		}

		public List<Paragraph> CreateRichTextParagraphs(StylePropertySet defaultStyle)
		{
			var paragraph = new Paragraph();
			var paragraphs = new List<Paragraph> { paragraph };
			foreach (var run in _Runs)
			{
				// Applies ToSoftReturns before splitting on newline characters.
				var lines = run.Key.ToSoftReturns().Split('\n');
				for (var i = 0; i < lines.Length; i++)
				{
					// Each line after the first starts a new paragraph, even when the line is
					// empty. So "a\n\nb" gives three paragraphs, and the middle one is empty.
					if (i > 0)
						paragraphs.Add(paragraph = new Paragraph());
					if (lines[i].Length == 0)
						continue;
					var styled = new Run(lines[i]);
					// Copies the default style first and the run's own style second, so a run
					// value overrides the default for the same property.
					foreach (var value in defaultStyle.PropertyValues)
						styled.StyleOverrides.SetValue(value.Key, value.Value);
					foreach (var value in run.Value.PropertyValues)
						styled.StyleOverrides.SetValue(value.Key, value.Value);
					paragraph.AddInlineElement(styled);
				}
			}
			return paragraphs;
		}

		public override string ToString()
		{
			var text = new StringBuilder();
			foreach (var run in _Runs)
				text.Append(run.Key);
			return text.ToString();
		}
	}
}
