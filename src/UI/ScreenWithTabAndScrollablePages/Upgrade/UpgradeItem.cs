/*
 * Shows one upgrade entry in a tab's list: a background and an indicator picked by grade, an icon,
 * a live countdown, and a button that forwards clicks to the inherited onClick. Load and
 * SetCompleteUpgrade both read the protected data field, which Load itself does not assign. While
 * an upgrade is pending, a coroutine rewrites the remaining time twice a second. The two animation
 * methods must run as a pair: AnimateUpgradeEffect disables the button and swaps the animator
 * controller, and OnUpgradeAnimFinish restores both.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PFExtensions;
using Garmerel.Uniswf;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ScreenWithTabAndScrollablePages.Upgrade
{
    public abstract class UpgradeItem : BaseItem
    {
        /// <summary>
        /// SetSelected turns every object in this list on or off together, and it returns true even
        /// when the list is empty.
        /// </summary>
        [SerializeField]
        List<GameObject> selected;

        [SerializeField]
        protected Image icon;
        [SerializeField]
        protected Button button;
        [SerializeField]
        protected Text upgradeTime;

        [SerializeField]
        SimpleUIAnimator sfwEffectBottom;
        [SerializeField]
        SimpleUIAnimator sfwEffectTop;
        /// <summary>
        /// The animator normally runs buttonAnimatorController; sizeAnimatorController is only in
        /// place between AnimateUpgradeEffect and OnUpgradeAnimFinish.
        /// </summary>
        [SerializeField]
        Animator animator;
        [SerializeField]
        RuntimeAnimatorController buttonAnimatorController;
        [SerializeField]
        RuntimeAnimatorController sizeAnimatorController;

        [SerializeField]
        private Image bg;
        [SerializeField]
        private List<Sprite> bgSpriteList;

        [SerializeField]
        private List<Sprite> indicatorSpriteList;
        [SerializeField]
        private Image indicator;
        
        protected UpgradeData data;
        private BaseTab tab;

        protected abstract UpgradeData CreateData(int id);

        /// <summary>
        /// Every Load step reads data, so data must be set before this runs. The dataId argument is
        /// not used here.
        /// </summary>
        public override void Load(int dataId, BaseTab tab)
        {
            this.tab = tab;

            LoadBg();
            LoadIndicator();
            LoadIcon();
            LoadTime();
            LoadBtn();
        }


        public override bool SetSelected(bool value)
        {
            foreach (var go in selected)
            {
                go.SetActive(value);
            }

            return true;
        }

        public void AnimateUpgradeEffect()
        {
            // The button stays disabled until OnUpgradeAnimFinish re-enables it, so a missed
            // finish call leaves the item unclickable.
            this.button.enabled = false;
            animator.runtimeAnimatorController = sizeAnimatorController;
            animator.SetTrigger("Animate");
            sfwEffectBottom.Play(UnitAnimator.State.attack, false, true);
            sfwEffectTop.Play(UnitAnimator.State.attack, false, true);
        }

        public void OnUpgradeAnimFinish()
        {
            this.button.enabled = true;
            animator.runtimeAnimatorController = buttonAnimatorController;
        }

        protected void SetDisable()
        {
            this.button.enabled = false;
            this.upgradeTime.transform.parent.gameObject.SetActive(false);
            indicator.gameObject.SetActive(false);
            // The empty sprite replaces the upgrade's big icon. SetNativeSize then resizes the
            // icon to that sprite.
            icon.sprite = data.emptySprite;
            icon.SetNativeSize();
        }

        /// <summary>
        /// Called again after an upgrade; LoadBtn keeps a single click listener however often it
        /// runs.
        /// </summary>
        protected void SetCompleteUpgrade()
        {
            this.upgradeTime.transform.parent.gameObject.SetActive(false);
            indicator.gameObject.SetActive(false);
            LoadBg();
            LoadIcon();
            LoadBtn();
        }
        
        private void LoadBg()
        {
            // Grades past the end of the list reuse the last sprite. With 3 sprites, grade 5 gives
            // 4 > 2 and takes the last one, while grade 2 takes index 1. A grade below 1 would
            // give a negative index, so grades start at 1.
            bg.sprite = data.grade - 1 > bgSpriteList.Count-1 
                ? bgSpriteList.Last() 
                : bgSpriteList[data.grade - 1];
            bg.SetNativeSize();
        }

        private void LoadIndicator()
        {
            var player = Main.Instance.player;
            
            ResourceData technologyPrice = data.technologyPrice;
            // Without a fragment price, left stays 0 and only IsUpgradeComplete decides whether
            // the indicator shows.
            int left = 0;
            if (technologyPrice.Fragment.Any())
            {
                IResourceItem resItem = technologyPrice.Fragment.First();
                int curFrag = player.Model.fragmentDict.ContainsKey(resItem.TypeId)
                    ? player.Model.fragmentDict[resItem.TypeId]
                    : 0;

                int needFrag = resItem.Quantity;

                // Only the first fragment in the price is checked. With 10 needed and 7 owned,
                // left is 3 and the indicator stays hidden.
                left = needFrag - curFrag;
            }

            indicator.sprite = data.grade - 1 > indicatorSpriteList.Count - 1
            ? indicatorSpriteList.Last()
            : indicatorSpriteList[data.grade - 1];
            indicator.SetNativeSize();
            // The indicator's sprite is set even when it ends up hidden, using the same
            // last-sprite clamp as the background.
            indicator.gameObject.SetActive(left <= 0 && this.data.IsUpgradeComplete);
        }

        private void LoadIcon()
        {
            icon.sprite = data.bigSprite;
            icon.SetNativeSize();
        }

        private void LoadBtn()
        {
            button.onClick.RemoveListener(OnButtonClick);
            button.onClick.AddListener(OnButtonClick);
        }

        private void OnButtonClick()
        {
            if (onClick != null) onClick();
        }

        private void LoadTime()
        {
            // A finished upgrade hides the whole timer row (the text's parent). Otherwise the
            // countdown coroutine starts and runs until this object is disabled or destroyed.
            if (data.IsUpgradeComplete)
            {
                this.upgradeTime.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                StartCoroutine(SetLeftedTimeCrtn());
            }
        }

        private IEnumerator SetLeftedTimeCrtn()
        {
            while (true)
            {
                // Negative remaining time is clamped, so an overdue upgrade reads as zero rather
                // than a negative duration.
                int leftedTimestamp = Mathf.Max(0, data.LeftedTimeUpgradeComplete);
                // The remaining seconds become a TimeSpan by turning them into a UTC date and
                // subtracting the Unix epoch.
                var leftedTime = leftedTimestamp.GetUtcDateTime().Subtract(PFExtensions.PFExtension.UNIX_EPOCH);

                // Days are folded into hours so long waits are not cut at 24. For example, 93784
                // seconds gives 1 day 2:03:04 and is shown as 26, 3, 4.
                upgradeTime.text = string.Format(LocaleData.instance.commonHourMinSecFormat
                    , leftedTime.Days * 24 + leftedTime.Hours
                    , leftedTime.Minutes
                    , leftedTime.Seconds);
                yield return new WaitForSeconds(0.5f);
            }
        }
    }
}
