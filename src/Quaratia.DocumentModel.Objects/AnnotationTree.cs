/*
 * Derives footnote text from an annotation's position in the diagram: the third one gives 3, and
 * one not in the list gives an empty string.
 */
namespace Quaratia.DocumentModel.Objects
{
	public class AnnotationTree
	{
		private readonly Diagram _Diagram;

		public AnnotationTree(Diagram diagram)
		{
			_Diagram = diagram;
		}

		public string GetFootnote(Annotation annotation)
		{
			var index = _Diagram.Annotations.IndexOf(annotation);
			return index < 0 ? "" : (index + 1).ToString();
		}
	}
}
