/*
 * Runs the tower upgrade screen: it holds a fixed list of tab items and one detail panel. Load
 * finds which TowerTypeData group contains a tower id, and LoadTab fills each tab with the
 * player's current grade of the matching tower and decides whether the tab is enabled and
 * unlocked. Start loads the group of Main.Instance.TowerId, clicks the first tab and then passes
 * itself to ScenarioFactory.TryStart. Items call back into Load when a timer ends and into
 * AnimateOpen when clicked.
 */
using UI.Tutorial;
using System.Linq;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace UI
{
    public class UpdateGUIManager : BaseGUIManager
    {
        [SerializeField]
        UpdateGUIPanel updateGUIPanel;

        [SerializeField]
        List<UpdateGUIItem> tabList;

        public UpdateGUIPanel UpdateGUIPanel
        {
            get { return updateGUIPanel; }
        }

        public List<UpdateGUIItem> TabList
        {
            get { return tabList; }
        }


        protected override void Start()
        {
            base.Start();
            Load(Main.Instance.TowerId);
            if (tabList.Count > 0)
            {
                // Invoking onClick runs whatever handler that tab's Load attached, so the first
                // tab's state takes effect at startup.
                tabList[0].Button.onClick.Invoke();
            }

            ScenarioFactory.TryStart(this);
        }

        /// <summary>
        /// Groups are checked in this order and the first one containing the id wins; an id found
        /// in no group leaves the tabs as they were.
        /// </summary>
        public void Load(int firstGradeDataId)
        {
            if (TowerTypeData.SALT_CATAPULT.Any(f => f == firstGradeDataId))
            {
                LoadTab(TowerTypeData.SALT_CATAPULT);
            }
            else if (TowerTypeData.HOLY_POST_FIRST.Any(f => f == firstGradeDataId))
            {
                LoadTab(TowerTypeData.HOLY_POST_FIRST);
            }
            else if (TowerTypeData.HOLY_POST_SECOND.Any(f => f == firstGradeDataId))
            {
                LoadTab(TowerTypeData.HOLY_POST_SECOND);
            }
            else if (TowerTypeData.ORGAN.Any(f => f == firstGradeDataId))
            {
                LoadTab(TowerTypeData.ORGAN);
            }
            else if (TowerTypeData.BELL.Any(f => f == firstGradeDataId))
            {
                LoadTab(TowerTypeData.BELL);
            }
            else if (TowerTypeData.BALLISTA.Any(f => f == firstGradeDataId))
            {
                LoadTab(TowerTypeData.BALLISTA);
            }
            else if (TowerTypeData.LANTERN.Any(f => f == firstGradeDataId))
            {
                LoadTab(TowerTypeData.LANTERN);
            }
            else if (TowerTypeData.BURP.Any(f => f == firstGradeDataId))
            {
                LoadTab(TowerTypeData.BURP);
            }
            else if (TowerTypeData.HOLY_BOOM.Any(f => f == firstGradeDataId))
            {
                LoadTab(TowerTypeData.HOLY_BOOM);
            }
        }

        void LoadTab(int[] towerList)
        {
            // Tab i is paired with towerList[i], so on a size mismatch an error is logged and no
            // tab is loaded.
            if (towerList.Count() != tabList.Count)
            {
                UnityEngine.Debug.LogError("Табов в сцене должно быть столько же сколько и башен");
                return;
            }

            for (var i = 0; i < tabList.Count; i++)
            {
                var data = TowerTypeData.itemDic[towerList[i]];
                var model = Main.Instance.player.Model;
                // If the player has a grade list with at least Generation entries, the entry at
                // Generation - 1 replaces the tab's tower. For example, Generation 2 with the list
                // [10, 14] shows tower 14.
                if (model.IsTowerGradeInfoExist(data) && model.GetTowerGradeInfo(data).generationGradeList.Count >= data.Generation)
                {
                    data = TowerTypeData.itemDic[model.GetTowerGradeInfo(data).generationGradeList[data.Generation - 1]];
                }

                // Enabled comes from the model. Unlocked means first generation, or a grade list
                // longer than Generation - 1; Generation 3 with a two-entry list stays locked.
                tabList[i].Load(data.Id, this, model.IsTowerUnlockAvailable(data),
                                data.Generation <= 1 || (model.IsTowerGradeInfoExist(data) &&
                                    model.GetTowerGradeInfo(data).generationGradeList.Count > data.Generation - 1));
            }
        }

        /// <summary>
        /// Clears Open on every tab, then sets it on the given animator, so at most the chosen tab
        /// stays open.
        /// </summary>
        public void AnimateOpen(Animator anim)
        {
            foreach (var f in tabList)
            {
                f.Anim.SetBool("Open", false);
            }

            anim.SetBool("Open", true);
        }
    }
}
