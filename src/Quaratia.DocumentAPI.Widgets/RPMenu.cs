namespace Quaratia.DocumentAPI.Widgets
{
	public class RPMenu : RPWidget
	{
		public bool IsVertical { get; set; }

		public RPTableCell GetParentCell()
		{
			var parent = Parent as RPWidget;
			while (parent != null && !(parent is RPTableCell))
				parent = parent.Parent as RPWidget;
			return (RPTableCell)parent;
		}
	}
}
