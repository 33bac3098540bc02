using System.Collections.Generic;
using UI.Tutorial;

namespace UI.ScreenWithTabAndScrollablePages
{
    /// <summary>
    /// Screen made of tabs (upgrade, book, bank). Exactly one tab is shown; its button switches to
    /// it. Panels, popups and dialogs open through the BaseGUIManager methods.
    /// </summary>
    public class BaseTabManager : BaseGUIManager
    {
        public List<BaseTab> tabList = new List<BaseTab>();

        public BaseTab SelectedTab { get; private set; }

        protected override void Start()
        {
            base.Start();
            foreach (var tab in tabList)
            {
                var clickedTab = tab;
                tab.Load(this);
                tab.Button.onClick.AddListener(() => OnTabClick(clickedTab));
            }

            if (tabList.Count > 0)
                SelectTab(tabList[StartTabIndex()]);

            ScenarioFactory.TryStart(this);
        }

        /// <summary>
        /// Refreshes the entries of the shown tab after a purchase or an upgrade.
        /// </summary>
        public override void UpdateView()
        {
            base.UpdateView();
            if (SelectedTab != null)
                SelectedTab.Reload();
        }

        /// <summary>
        /// The bank opens on the tab it was asked for (Main.LoadBankScene); other screens on the
        /// first tab.
        /// </summary>
        private int StartTabIndex()
        {
            int index = Main.Instance.IsOnBankScene ? Main.Instance.BankTab : 0;
            return index < tabList.Count ? index : 0;
        }

        private void OnTabClick(BaseTab tab)
        {
            if (IteractionLocked || tab == SelectedTab)
                return;
            SelectTab(tab);
        }

        private void SelectTab(BaseTab tab)
        {
            SelectedTab = tab;
            foreach (var other in tabList)
            {
                if (other != tab)
                    other.SetActive(false);
            }
            tab.SetActive(true);
        }
    }
}
