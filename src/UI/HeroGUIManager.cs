/*
 * Builds the hero selection screen: Start creates one tab per hero type, selects a starting tab
 * and starts any tutorial scenario. Clicking a tab marks it selected and creates a new preview
 * page behind the current one; if a page is already shown, interaction is locked and its Hide
 * animation plays. OnScrollAnimFinish then destroys the old page and promotes the new one.
 * HeroGUIPanel.Load runs on each selection and refresh, and the panel reads CurrentItem to fill in
 * its details.
 */
using System.Collections.Generic;
using UI.Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class HeroGUIManager : BaseGUIManager
    {
        [SerializeField] Transform tabGrid;
        [SerializeField] Transform heroPreviewParent;
        [SerializeField] HeroGUIPanel heroGUIPanel;
        [SerializeField] ScrollRect scroll;

        List<HeroItem> tabItems = new List<HeroItem>();
        HeroGUIPage currentPage;
        HeroGUIPage nextPage;

        public HeroItem CurrentItem { get; private set; }
        public HeroGUIPanel HeroGUIPanel { get { return heroGUIPanel; } }

        protected override void Awake()
        {
            DebugLogger.StartTracking("Hero");
            base.Awake();
        }

        void OnDestroy()
        {
            DebugLogger.FinishTracking("Hero");
        }

        protected override void Start()
        {
            base.Start();
            Load();
            ScenarioFactory.TryStart(this);
        }

        void Load()
        {
            foreach (var d in HeroTypeData.HeroTypeDic.Values)
            {
                var newHeroTab = HeroItem.Create(tabGrid, "GUI/HeroGUITab");
                var data = d;
                newHeroTab.Load(d,
                    () =>
                    {
                        // Re-clicking the current tab, or clicking while a transition is locked on
                        // an opened screen, does nothing.
                        if (CurrentItem == newHeroTab)
                            return;

                        if (IteractionLocked && IsOpened)
                            return;

                        CurrentItem = newHeroTab;
                        AnimateOpen(CurrentItem);

                        // Load new page
                        nextPage = Instantiate(Main.Instance.Prefabs.GetGui("GUI/HeroPreview")).GetComponent<HeroGUIPage>();
                        nextPage.Load(this);
                        nextPage.transform.SetParent(heroPreviewParent, false);
                        // First sibling places the new page behind the page being hidden.
                        nextPage.transform.SetAsFirstSibling();

                        nextPage.Preview.sprite = HeroIconLoader.GetSprite(data.id, HeroIconLoader.Type.big);
                        nextPage.Preview.SetNativeSize();

                        nextPage.Animator.SetTrigger("Show");

                        if (currentPage != null)
                        {
                            IteractionLocked = true;
                            currentPage.Animator.SetTrigger("Hide");
                        }
                        else
                        {
                            // The first selection has no old page, so no transition lock is taken
                            // and the new page becomes current at once.
                            currentPage = nextPage;
                        }

                        heroGUIPanel.Load(this);
                    });

                tabItems.Add(newHeroTab);
            }

            // Main.Instance.HeroTab picks the initial tab only if it is a valid index; otherwise
            // no tab starts selected.
            if (tabItems.Count > Main.Instance.HeroTab)
            {
                tabItems[Main.Instance.HeroTab].onClick();
            }

            // Scrolling is enabled only with more than 8 tabs.
            scroll.enabled = tabItems.Count > 8;
        }

        /// <summary>
        /// Ends the transition started in the tab handler: unlocks interaction, destroys the hidden
        /// page and makes the new page current.
        /// </summary>
        public void OnScrollAnimFinish()
        {
            IteractionLocked = false;
            Destroy(currentPage.gameObject);
            currentPage = nextPage;
        }

        public override void UpdateView()
        {
            base.UpdateView();
            foreach (var t in tabItems)
            {
                t.UpdateView();
            }

            heroGUIPanel.Load(this);
        }

        void AnimateOpen(HeroItem item)
        {
            foreach (var i in tabItems)
                i.SetSelected(false);

            item.SetSelected(true);
        }

        public void OnPurchaseSucces(HeroTypeData data)
        {
            Main.Instance.player.Buy(data, "HeroScene");
            UpdateView();
        }
    }
}
