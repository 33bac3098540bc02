/*
 * Drives one buff button in a level's buff panel. Load stores the buff data, level view and owning
 * panel, sets the big icon and calls UpdateView, which shows the owned count or the price and
 * rebinds the click handler. OnClick does one of four things: opens a buy popup, starts a store
 * purchase, applies the buff at once and starts a cooldown, or hands the item to the panel for
 * target selection. Open, close and size animations swap RuntimeAnimatorControllers on one
 * Animator and return to the button controller afterwards. The isCooldownAnimationOn flag is
 * shared by the animation callbacks, SetDisable and the cooldown coroutine so nothing re-enables
 * the button mid-cooldown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class BuffItem : MonoBehaviour
    {
        [SerializeField] Text countLabel;
        [SerializeField] Text priceLabel;
        [SerializeField] Text plusLabel;
        [SerializeField] CurrencyIconLoader priceIcon;
        [SerializeField] Button button;
        [SerializeField] Image icon;
        [SerializeField] Image progressBar;

        [SerializeField] Animator animator;
        [SerializeField] RuntimeAnimatorController buttonAnimatorController;
        [SerializeField] RuntimeAnimatorController openAnimatorController;
        [SerializeField] RuntimeAnimatorController sizeAnimatorController;

        [SerializeField] BuffItemBlik blik;

        LevelView levelView;
        public BuffTypeData data;
        BuffPanel panel;
        /// <summary>
        /// True while CooldownCrtn runs; the open/close finish callbacks and SetDisable read it to
        /// keep the button disabled until the cooldown ends.
        /// </summary>
        bool isCooldownAnimationOn;
        /// <summary>
        /// Kept so BreakCooldown can stop the exact coroutine that was started on Main.Instance.
        /// </summary>
        IEnumerator cooldownCrtn;

        public Button Button
        {
            get
            {
                return button;
            }
        }

        public BuffItemBlik Blik
        {
            get
            {
                return blik;
            }
        }

        public bool IsReadyForBlikAnim
        {
            get
            {
                // False while the item is hidden, animating open or close, or cooling down, since
                // each of those disables the button.
                return isActiveAndEnabled && button.enabled;
            }
        }

        /// <summary>
        /// Must run before UpdateView, OnClick or AnimateCooldown, which all dereference data,
        /// levelView and panel.
        /// </summary>
        public void Load(BuffTypeData data, LevelView levelView, BuffPanel panel)
        {
            this.levelView = levelView;
            this.data = data;
            this.panel = panel;
            icon.sprite = BuffIconLoader.GetSprite(data.id, BuffIconLoader.Type.big);
            icon.SetNativeSize();
            UpdateView();
        }

        public void AnimateOpen()
        {
            button.enabled = false;
            animator.runtimeAnimatorController = openAnimatorController;
            gameObject.SetActive(true);

            // Skips retriggering when the animator is inactive or already in the Open state; the
            // button stays disabled until OnOpenAnimFinish.
            if (!animator.isActiveAndEnabled || animator.GetCurrentAnimatorStateInfo(0).IsName("Open"))
                return;

            animator.SetFloat("Speed", 1);
            animator.SetTrigger("Open");
        }

        public void AnimateClose()
        {
            button.enabled = false;
            animator.runtimeAnimatorController = openAnimatorController;

            if (!animator.isActiveAndEnabled || animator.GetCurrentAnimatorStateInfo(0).IsName("Close"))
                return;

            // Close plays the open controller backwards; the sign of Speed is what the two finish
            // callbacks use to tell the directions apart.
            animator.SetFloat("Speed", -1);
            animator.SetTrigger("Close");
        }

        public void OnOpenAnimFinish()
        {
            // A negative Speed means the item is closing, so this callback is ignored and
            // OnCloseAnimFinish handles the end instead.
            if (animator.GetFloat("Speed") < 0)
                return;

            animator.runtimeAnimatorController = buttonAnimatorController;

            if (!isCooldownAnimationOn)
                button.enabled = true;
        }

        public void OnCloseAnimFinish()
        {
            // Mirror of the open check: a positive Speed means the item is opening, so it must not
            // be hidden.
            if (animator.GetFloat("Speed") > 0)
                return;

            animator.runtimeAnimatorController = buttonAnimatorController;

            if (!isCooldownAnimationOn)
                button.enabled = true;
            // Deactivating the object does not stop a running cooldown, because that coroutine
            // runs on Main.Instance rather than on this component.
            gameObject.SetActive(false);
        }

        public void AnimateSize()
        {
            animator.runtimeAnimatorController = sizeAnimatorController;
            animator.SetTrigger("Animate");
            // Invoke is given a third of a second and a callback that restores the button
            // controller after the size pulse.
            this.Invoke(1f / 3f, () => animator.runtimeAnimatorController = buttonAnimatorController);
        }

        void ShowPlus()
        {
            countLabel.transform.parent.gameObject.SetActive(false);
            priceLabel.transform.parent.gameObject.SetActive(false);
            plusLabel.transform.parent.gameObject.SetActive(true);
        }

        public void UpdateView()
        {
            var countInStore = Main.Instance.player.Model.GetCurrentCount(data);

            // All three groups are hidden first, so at most one ends up visible; abilities show
            // none.
            countLabel.transform.parent.gameObject.SetActive(false);
            priceLabel.transform.parent.gameObject.SetActive(false);
            plusLabel.transform.parent.gameObject.SetActive(false);
            if (!data.IsAbility)
            {
                if (countInStore > 0)
                {
                    countLabel.transform.parent.gameObject.SetActive(true);
                    // Example: 3 owned renders as x followed by a white 3 via rich text.
                    countLabel.text = string.Format("x<color=#FFFFFFFF>{0}</color>", countInStore);
                }
                else
                {
                    // The price group appears only when ShowFirst reports it filled the label, and
                    // turns red when the player cannot afford the technology price.
                    if (priceIcon.ShowFirst(data.technologyPrice, priceLabel))
                    {
                        priceLabel.color = Main.Instance.player.Model.HasPrice(data.technologyPrice.ResourceList) ? Color.white : Color.red;
                        priceLabel.transform.parent.gameObject.SetActive(true);
                    }
                }
            }

            // Clearing before adding keeps a single OnClick listener however often UpdateView
            // runs.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnClick);
        }

        void OnClick()
        {
            if (!levelView.IsLevelStarted)
                return;

            var countInStore = Main.Instance.player.Model.GetCurrentCount(data);
            // Resets any open or size controller so the click plays the button animations.
            animator.runtimeAnimatorController = buttonAnimatorController;

            if (data.IsAbility)
            {
                UpdateView();
                return;
            }

            // With none owned, the item opens the buy popup when the player can pay, otherwise
            // starts a store purchase for bank item 7 if that entry exists.
            if (countInStore == 0)
            {
                if (Main.Instance.player.Model.HasPrice(data.technologyPrice.ResourceList))
                {
                    ShowPlus();
                    var buyPanel = panel.Manager.OpenPopup<PopupManager>("GUI/LevelBuyPopup", true, true);
                    buyPanel.Load(
                        data,
                        transform.position,
                        panel.Manager,
                        () =>
                        {
                            foreach (var item in panel.ItemList)
                                item.UpdateView();

                            AnimateSize();
                        });

                    // Deferred one frame and reads buyPanel.CurrentPanel only then; when that
                    // panel closes, this item refreshes its count or price.
                    this.InvokeAfterWaitFrame(() => { buyPanel.CurrentPanel.OnClose += UpdateView; });
                }
                else
                {
                    var bankItem = BankTypeData.itemDic[7];

                    if (bankItem != null)
                    {
                        panel.Manager.NeedPause = false;
                        Main.Instance.purchaser.onSucces += OnPurchaseSuccess;
                        Main.Instance.purchaser.onFail += OnPurchaseFail;
                        // If the manager closes first, both handlers are detached so a later
                        // purchase result does not reach this item.
                        panel.Manager.OnClose += () =>
                            {
                                Main.Instance.purchaser.onSucces -= OnPurchaseSuccess;
                                Main.Instance.purchaser.onFail -= OnPurchaseFail;
                            };
                        Main.Instance.purchaser.BuyProductID(bankItem.packId);
                    }
                }

                return;
            }

            // Buffs in WithoutAOE need no target: one is consumed, applied at Vector3.zero at the
            // current local time, and the cooldown starts. Others go to the panel via
            // ShowBuffSelect for targeting.
            if (BuffTypeData.WithoutAOE.Contains(data.id))
            {
                // For id 11 the click does nothing while base health at the current local time is
                // at or above the base maximum, so no charge is spent.
                if (data.id == 11 && levelView.Model.baseHealthHistory[levelView.LocalTime] >= levelView.Model.data.baseMaxHp)
                    return;

                Main.Instance.player.Decrease(data);
                levelView.Controller.ApplyBuff(levelView.LocalTime, data, Vector3.zero);
                levelView.AchieveUseBuff(data.id);
                levelView.HideCross();
                panel.ShowBuffSelect(null);
                AnimateCooldown();
            }
            else
            {
                levelView.HideCross();
                panel.ShowBuffSelect(this);
            }
        }

        void OnPurchaseSuccess(string packId)
        {
            Main.Instance.purchaser.onSucces -= OnPurchaseSuccess;
            Debug.LogFormat("BuffItem.OnPurchaseSuccess");

            foreach (var item in panel.ItemList)
            {
                item.UpdateView();
            }

            panel.Manager.NeedPause = true;
        }

        void OnPurchaseFail()
        {
            Main.Instance.purchaser.onFail -= OnPurchaseFail;
            Debug.LogFormat("BuffItem.OnPurchasFail");
            panel.Manager.NeedPause = true;
        }

        /// <summary>
        /// Refreshes labels, disables the button and shows the bar, then counts the ability's
        /// Cooldown from the current local time.
        /// </summary>
        public void AnimateCooldown()
        {
            UpdateView();
            SetActive(false);
            isCooldownAnimationOn = true;

            cooldownCrtn = CooldownCrtn(levelView.LocalTime, data.ability.Cooldown);
            Main.Instance.StartCoroutine(cooldownCrtn);
        }

        void SetActive(bool value)
        {
            progressBar.enabled = !value;
            button.enabled = value;
        }

        /// <summary>
        /// Uses levelView.LocalTime, not real time. Example: duration 10 with 2.5 elapsed gives
        /// fill 0.75; once elapsed exceeds the duration the button comes back.
        /// </summary>
        IEnumerator CooldownCrtn(float startTime, float duration)
        {
            while (levelView.LocalTime - startTime <= duration)
            {
                progressBar.fillAmount = 1 - (levelView.LocalTime - startTime) / duration;
                yield return new WaitForEndOfFrame();
            }

            isCooldownAnimationOn = false;
            SetActive(true);
            UpdateView();
        }

        /// <summary>
        /// No-op unless a cooldown is running; otherwise ends it at once with the same restore
        /// steps as the coroutine's end.
        /// </summary>
        public void BreakCooldown()
        {
            if (!isCooldownAnimationOn)
                return;

            Main.Instance.StopCoroutine(cooldownCrtn);
            isCooldownAnimationOn = false;
            SetActive(true);
            UpdateView();
        }

        /// <summary>
        /// Ignored during a cooldown so its bar is not overwritten; true disables the button with a
        /// full bar, false enables it with an empty one.
        /// </summary>
        public void SetDisable(bool value)
        {
            if (isCooldownAnimationOn)
                return;

            SetActive(!value);

            progressBar.fillAmount = value ? 1 : 0;
        }
    }
}
