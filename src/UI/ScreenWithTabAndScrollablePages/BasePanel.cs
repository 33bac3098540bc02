namespace UI.ScreenWithTabAndScrollablePages
{
    /// <summary>
    /// Panel of a tab screen. A tab's page panel overrides Load to show the item the tab opened;
    /// popups of the screen (hero info, hero upgrade) derive from it without loading from a tab.
    /// </summary>
    public class BasePanel : global::BasePanel
    {
        /// <summary>
        /// Called by BaseTab.Open with the opened id; a panel that is no page has nothing to load.
        /// </summary>
        public virtual void Load(int dataId, BaseTab tab)
        {
        }
    }
}
