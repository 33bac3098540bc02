using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Level boost bar. The abilities the player owns are always on it; the open button grows a
    /// background that shows the other boosts. Choosing an area boost makes it the level's current
    /// boost until it is applied on the map or deselected.
    /// </summary>
    public class BuffPanel : BasePanel
    {
        [SerializeField] private Button buffOpenBtn;
        [SerializeField] private Animator bgAnimator;
        [SerializeField] private BuffItem itemPrefab;
        [SerializeField] private Transform abilityGrid;
        [SerializeField] private Transform buffGrid;
        /// <summary>
        /// Mark put on the chosen boost.
        /// </summary>
        [SerializeField] private GameObject buffSelect;

        /// <summary>
        /// Runs once, when the background has grown and the boosts are shown.
        /// </summary>
        public Action onBuffPanelBgGrowFinish;

        private readonly List<BuffItem> itemList = new List<BuffItem>();
        private LevelView levelView;
        private BuffItem selectedItem;
        private bool isBuffListOpen;

        public Button BuffOpenBtn { get { return buffOpenBtn; } }
        public List<BuffItem> ItemList { get { return itemList; } }
        public LevelGUIManager Manager { get; private set; }

        public void Load(LevelView levelView, LevelGUIManager manager)
        {
            this.levelView = levelView;
            Manager = manager;

            foreach (var item in itemList)
                Destroy(item.gameObject);
            itemList.Clear();

            var model = Main.Instance.player.Model;
            var available = levelView.Model.data.availableBuffList;
            foreach (var data in BuffTypeData.itemDic.Values)
            {
                // The level lists the boosts it allows, each ability by its first grade.
                if (!available.Any(buff => buff.id == data.FirstGradeId))
                    continue;

                if (data.IsAbility)
                {
                    if (IsOwnedAbilityGrade(model, data))
                        CreateItem(data, abilityGrid).gameObject.SetActive(true);
                }
                else
                {
                    // Hidden until the background has grown.
                    CreateItem(data, buffGrid).gameObject.SetActive(false);
                }
            }

            isBuffListOpen = false;
            buffOpenBtn.onClick.RemoveAllListeners();
            buffOpenBtn.onClick.AddListener(OnBuffOpenBtnClick);
            SetBuffOpenBtnEnabled(itemList.Any(item => !item.data.IsAbility));
            ShowBuffSelect(null);
        }

        public void SetBuffOpenBtnEnabled(bool value)
        {
            buffOpenBtn.enabled = value;
        }

        /// <summary>
        /// Folds the boost list away; the chosen boost stays chosen, so the click on the map that
        /// folds it can still place the boost.
        /// </summary>
        public void CloseBuffPanel()
        {
            if (!isBuffListOpen)
                return;

            isBuffListOpen = false;
            foreach (var item in itemList.Where(item => !item.data.IsAbility))
                item.AnimateClose();
            PlayBgAnim(false);
        }

        /// <summary>
        /// Marks the boost chosen and makes it the level's current boost; null clears both.
        /// </summary>
        public void ShowBuffSelect(BuffItem item = null)
        {
            selectedItem = item;
            if (levelView != null)
                levelView.CurrentBuff = item != null ? item.data : null;

            if (item == null)
            {
                buffSelect.SetActive(false);
                return;
            }

            buffSelect.transform.SetParent(item.transform, false);
            buffSelect.transform.localPosition = Vector3.zero;
            buffSelect.SetActive(true);
        }

        /// <summary>
        /// Called when the chosen boost was placed: it starts its cooldown and every boost shows its
        /// new count. LevelView clears its current boost itself after this.
        /// </summary>
        public void OnApplyBuff()
        {
            if (selectedItem != null)
                selectedItem.AnimateCooldown();

            selectedItem = null;
            buffSelect.SetActive(false);

            foreach (var item in itemList)
                item.UpdateView();
        }

        /// <summary>
        /// Animation event at the end of the background growing.
        /// </summary>
        public void OnBgGrowFinish()
        {
            foreach (var item in itemList.Where(item => !item.data.IsAbility))
            {
                item.UpdateView();
                item.AnimateOpen();
            }
            SetBuffOpenBtnEnabled(true);

            var callback = onBuffPanelBgGrowFinish;
            onBuffPanelBgGrowFinish = null;
            if (callback != null)
                callback();
        }

        /// <summary>
        /// Animation event at the end of the background shrinking.
        /// </summary>
        public void OnBgShrinkFinish()
        {
            SetBuffOpenBtnEnabled(true);
        }

        private void OnBuffOpenBtnClick()
        {
            if (isBuffListOpen)
            {
                CloseBuffPanel();
                return;
            }

            isBuffListOpen = true;
            PlayBgAnim(true);
        }

        /// <summary>
        /// The open button waits for the animation to end; without an Animator it ends at once.
        /// </summary>
        private void PlayBgAnim(bool grow)
        {
            SetBuffOpenBtnEnabled(false);
            if (bgAnimator == null)
            {
                if (grow)
                    OnBgGrowFinish();
                else
                    OnBgShrinkFinish();
                return;
            }

            bgAnimator.SetTrigger(grow ? "Grow" : "Shrink");
        }

        private BuffItem CreateItem(BuffTypeData data, Transform parent)
        {
            var item = Instantiate(itemPrefab.gameObject, parent).GetComponent<BuffItem>();
            item.Load(data, levelView, this);
            itemList.Add(item);
            return item;
        }

        /// <summary>
        /// An ability line is on the bar with the last grade the player has finished upgrading.
        /// </summary>
        private static bool IsOwnedAbilityGrade(PlayerModel model, BuffTypeData data)
        {
            var info = model.GetAbilityGradeInfo(data);
            if (info == null)
                return false;

            var ownedId = info.generationGradeList.LastOrDefault(id => BuffTypeData.itemDic.ContainsKey(id) && BuffTypeData.itemDic[id].IsUpgradeComplete);
            return ownedId == data.id;
        }
    }
}
