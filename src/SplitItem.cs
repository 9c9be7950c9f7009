/*
 * Holds one split job: source, page bounds and destination path.
 */
namespace TeltaDex
{
	class SplitItem : ActionItem
	{
		public int Start;

		public int End;

		public string Destination = string.Empty;
	}
}
