using TeltaDex.Properties;

namespace TeltaDex
{
	/// <summary>
	/// This is a simple page. Actor and OptionType are undertermined.
	/// </summary>
	/// <typeparam name="OptionType"></typeparam>
	class SimplePage<OptionType>: ActionPage<ActionItem, OptionType>
	{
		// Get a simple work item by index.
		protected override ActionItem GetIthActionItem(SellanexGrid grid, int i)
		{
			// return a simple work item (such as for crop)
			ActionItem item = new ActionItem();
			// The grid cell is assumed to hold the source file path as a string; another type
			// makes the cast throw.
			item.Source = (string)grid.Source.GetValueAt(i);
			return item;
		}
	}
}
