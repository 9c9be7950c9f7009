/*
 * Work items for batch actions: a source path, plus a destination path in DestinationItem.
 */
#region


#endregion

namespace TeltaDex
{
    public class ActionItem
    {
        public string Source;

        public override string ToString()
        {
            return Source;
        }
    }

    public class DestinationItem : ActionItem
    {
        public string Destination;
    }
}
