/*
 * Win screen shown on the map scene. Load picks the ad reward drop when ads are wanted, lists the
 * drops over up to two rows, reopens the map GUI when the panel closes and disables the curtain
 * button. Next chains, on close, an optional hero reward panel, the ad x2 panel and a rate panel.
 * Restart replaces every close handler with one that loads the map scene and selects the last
 * played level.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class MapWinPanel : BaseWinPanel
    {
        private MapGUIManager mapGUI;
        private IResourceItem adsDrop;

        public override void Load(BaseGUIManager gui, bool needAds)
        {
            base.Load(gui, needAds);
            
            mapGUI = gui as MapGUIManager;
            if (mapGUI == null)
            {
                Debug.LogError("Окно победы запусктилось не на той сцене, ожидалась MapScene");
                return;
            }

            if (needAds)
            {
                // Stays null when ads are not wanted or no currency item with TypeId 5 is present,
                // and then OnNextClick adds no reward chain.
                adsDrop = Main.Instance.ChestDropList.FirstOrDefault(item => item.ResourceType == ResourceType.Currency && item.TypeId == 5);
            }

            OnClose += () => { mapGUI.PlayOpenAnim(); };

            var drops = Main.Instance.ChestDropList.Where(f => f.ResourceType != ResourceType.ChestView && f.Sprite != null).ToList();
            // The first seven drops go to row 0 and the rest to row 1, so 10 drops split 7 and 3.
            // More than seven drops need at least two rows in dropParentList.
            if (drops.Count <= 7)
            {
                ShowDropPanel(drops, dropParentList[0]);
            }

            else 
            {
                var drops1 = new List<IResourceItem>();
                var drops2 = new List<IResourceItem>();
                for (var i = 0; i < drops.Count; i++)
                {
                    if (i < 7) drops1.Add(drops[i]);
                    else drops2.Add(drops[i]);
                }
                ShowDropPanel(drops1, dropParentList[0]);
                ShowDropPanel(drops2, dropParentList[1]);
            }

            mapGUI.PanelCurtain.GetComponent<Button>().enabled = false;
        }

        protected override void OnNextClick()
        {
            base.OnNextClick();
            if (adsDrop != null)
                OnClose += () =>
                {
                    // The hero reward panel comes first only for a set hero whose upgrade flag is
                    // on; the ad x2 panel then opens when it closes.
                    bool showHeroPanel = Main.Instance.HeroId > 0 && Main.Instance.player.HeroWasUpgraded;

                    if (showHeroPanel)
                    {
                        var heroPanel = mapGUI.OpenHeroRewardPanel(Main.Instance.HeroId);
                        heroPanel.OnClose += OpenAdX2Panel;
                    }
                    else OpenAdX2Panel();
                };

            mapGUI.TryHideOpenedPanel();
        }

        private void OpenAdX2Panel()
        {
            var adX2Panel = mapGUI.OpenAdX2Panel(adsDrop);
            // The rate panel follows the ad x2 panel only while showRatePanelAfterThirdLevel is
            // false and at least three locations are recorded.
            bool showRatePanel = !Main.Instance.player.Model.showRatePanelAfterThirdLevel && Main.Instance.player.Model.LocationDict.Count >= 3;
            if (showRatePanel)
                adX2Panel.OnClose += () =>
                {
                    mapGUI.OpenRatePanel();
                    Main.Instance.player.SaveShowRatePanelAfterThirdLevel();
                };
        }

        protected override void OnRestartClick()
        {
            base.OnRestartClick();
            
            // Assignment, not +=, drops the handler from Load that reopens the map GUI, along with
            // any others.
            OnClose = () =>
            {
                Main.Instance.LoadMapScene();
                foreach (var chapterData in ChapterData.ChapterDic.Values)
                {
                    foreach (var levelIcon in chapterData.LocationList.Where(levelIcon => Main.Instance.lastPlayedLocationId == levelIcon.IconId))
                    {
                        Main.Instance.startLevelPanelInfo = levelIcon;
                        break;
                    }
                }
            };
            PlayCloseAnim();
        }
    }
}
