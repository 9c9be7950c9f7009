using TeltaDex.Properties;

namespace TeltaDex
{
    /// <summary>
    /// Page for the burst action, using a PdfBurster as its actor.
    /// </summary>
    internal class BurstPage : SimplePage<object>
    {
        public override string ActionName => Resources.BurstPage_ActionName;

        protected override void InitializeActor()
        {
            Actor = new PdfBurster();
        }
    }
}
