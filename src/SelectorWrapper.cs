/*
 * Holds a shared callback that the derived dialog wrappers hand results to.
 */
namespace TeltaDex
{
    public abstract class SelectorWrapper
    {
        protected static SelectedCallback selectedCallback;

        /// <summary>
        /// The stored callback is cleared after one use, so a second call without a new callback
        /// does nothing.
        /// </summary>
        protected static void OnSelectionDone(string[] items)
        {
            if (selectedCallback != null)
                selectedCallback(items);
            selectedCallback = null;
        }
    }
}
