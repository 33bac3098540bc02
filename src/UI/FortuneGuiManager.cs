/*
 * Runs the fortune wheel screen with a free spin on a cooldown and a paid spin bought in the
 * store. A spin picks a weighted slot and a weighted prize, then starts the wheels, the imp
 * animation and, one time in ten, the turbo metaluga effect. The screen stays locked until that
 * spin's own button stops it; a click on that button, or the re-click scheduled 5 seconds later,
 * does the stop. Stopping applies the prize at once, then chains the wheel stop, the imp stop and
 * a 1-second delay before unlocking, restarting the free-spin timer and opening the ad-doubling
 * panel. State is kept in the state, drop and two pressed flags.
 */
using PFExtensions;
using Garmerel.Native.Crossplatform;
using Garmerel.Uniswf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
namespace UI
{
    public class FortuneGuiManager : BaseGUIManager
    {
        [SerializeField]
        FortuneWheelsController fortuneWeels;
        [SerializeField]
        FortuneMetalugaController metaluga;
        [SerializeField]
        Button freeBtn;
        [SerializeField]
        Button payBtn;
        [SerializeField]
        Image freeBtnImage;
        [SerializeField]
        Sprite freeBtnRunSprite;
        [SerializeField]
        Sprite freeBtnStopSprite;
        [SerializeField]
        Image payBtnImage;
        [SerializeField]
        Sprite payBtnRunSprite;
        [SerializeField]
        Sprite payBtnStopSprite;
        [SerializeField]
        Text freeBtnText;
        [SerializeField]
        Text payBtnText;
        [SerializeField]
        Material grayscale;
        [SerializeField]
        Image bg;
        [SerializeField]
        Animator stopBtnPulseAnim;

        IResourceItem drop;
        State state;
        FortuneImpController fortuneImp;

        /// <summary>
        /// These flags let the button that started a spin through the interaction lock so it can
        /// stop that same spin; Stop clears both.
        /// </summary>
        bool freeBtnPressed;
        bool payBtnPressed;

        protected override void Start()
        {
            base.Start();
            bg.sprite = DLCManager.LoadSprite("FortuneBg.png");
            bg.SetNativeSize();
            fortuneImp = FortuneImpController.Create(fortuneWeels.InnerTransform);
            LoadFreeBtn();
            LoadPayBtn();
            StartCoroutine(TimerTick());
        }

        private void LoadFreeBtn()
        {
            freeBtn.onClick.RemoveAllListeners();
            freeBtn.onClick.AddListener(() =>
            {
                // While locked, only the button whose pressed flag is set gets through.
                if (IteractionLocked && !freeBtnPressed)
                {
                    return;
                }
                freeBtnPressed = true;
                switch (state)
                {
                    case State.FreeRun:
                        Stop(true);
                        break;
                    case State.PayRun:
                        break;
                    case State.Stop:
                        // Run sets state to FreeRun, so the scheduled re-click reaches the FreeRun
                        // case and stops the spin.
                        Run(true);
                        this.Invoke(5f, () =>
                       {
                           freeBtn.onClick.Invoke();
                       });
                        break;
                }
            });

        }
        private void LoadPayBtn()
        {
            // The paid button shows the store's price string for the "paid_spin_1" product.
            payBtnText.text = Main.Instance.purchaser.GetPriceString("paid_spin_1");
            payBtn.onClick.RemoveAllListeners();
            payBtn.onClick.AddListener(() =>
            {
                if (IteractionLocked && !payBtnPressed)
                {
                    return;
                }
                payBtnPressed = true;
                switch (state)
                {
                    case State.FreeRun:
                        break;
                    case State.PayRun:
                        Stop(false);
                        break;
                    case State.Stop:
                        // Only starts the purchase; the spin itself starts in OnPurchaseSucces.
                        Main.Instance.purchaser.BuyProductID("paid_spin_1");
                        break;
                }
            });
        }
        /// <summary>
        /// Starts a paid spin and schedules a paid-button click after 5 seconds. With state PayRun,
        /// that click calls Stop(false).
        /// </summary>
        public void OnPurchaseSucces()
        {
            Run(false);
            this.Invoke(5f, () =>
            {
                payBtn.onClick.Invoke();
            });
        }
        private void Run(bool isFree)
        {
            if (isFree)
            {
                state = State.FreeRun;
                freeBtnImage.sprite = freeBtnStopSprite;
                freeBtnText.text = LocaleData.instance.fortuneStopBtn;
                stopBtnPulseAnim.enabled = true;
            }
            else
            {
                state = State.PayRun;
                payBtnImage.sprite = payBtnStopSprite;
            }
            // Slot lists come from FortuneData entry 1; the free and paid spins use different
            // lists.
            List<ResourceData> slotList = isFree ? FortuneData.itemDic[1].freeSlotList : FortuneData.itemDic[1].paySlotList;

            int index = FindRandomSlotIndex(slotList);
            drop = GetDrop(slotList[index]);
            // Random.Range with int bounds excludes 10, so turbo happens when 0 comes up, one
            // chance in ten.
            bool isTurbo = Random.Range(0, 10) == 0;
            // The wheels get a 1-based slot number and turn the outer ring to 30 degrees times it,
            // so index 0 lands at 30.
            fortuneWeels.Run(isTurbo, index + 1);
            fortuneImp.Run(isTurbo);
            if (isTurbo)
            {
                metaluga.Run();
            }

            Main.Instance.LogManager.ProcessFortuneLog(index + 1, isFree ? "free" : "pay");

            IteractionLocked = true;
        }
        /// <summary>
        /// The prize chosen in Run is granted before any stop animation starts. A chest goes
        /// through OpenChest, and the chest plus its contents go into ChestDropList. A plain prize
        /// is applied once here, and AdX2Panel may apply it again.
        /// </summary>
        private void Stop(bool isFree)
        {
            freeBtnPressed = false;
            payBtnPressed = false;
            if (isFree)
            {
                // Only a free spin saves the spin stamp, which restarts the free-spin cooldown in
                // TimerTick.
                Main.Instance.player.SaveLastFortuneSpinStamp();
                freeBtnImage.sprite = freeBtnRunSprite;
                freeBtnText.text = LocaleData.instance.fortuneSpinBtn;
            }
            else
            {
                payBtnImage.sprite = payBtnRunSprite;
            }
            state = State.Stop;
            stopBtnPulseAnim.enabled = false;
            // Stops TimerTick along with any other coroutine on this component; TimerTick is
            // started again after the stop animations.
            StopAllCoroutines();

            //Add drops
            List<IResourceItem> drop;
            if (this.drop.ResourceType == ResourceType.Chest)
            {
                drop = Main.Instance.player.OpenChest(ChestTypeData.chestDic[this.drop.TypeId]);
                Main.Instance.ChestDropList.Add(this.drop);
                Main.Instance.ChestDropList.AddRange(drop);
            }
            else
            {
                drop = new List<IResourceItem>() { this.drop };
                // The prize is applied right away at x1, before any animation finishes; OpenChest
                // has already applied a chest's contents.
                Main.Instance.player.ApplyDrops(drop, 1);
            }

            // Nested callbacks set the order: wheels settle, then the imp finishes its stop
            // animation, then a 1-second pause, and only then does the screen unlock and open the
            // ad panel.
            fortuneWeels.Stop(() =>
            {
                fortuneImp.Stop(() =>
                {
                    this.Invoke(1f, () =>
                    {
                        IteractionLocked = false;
                        StartCoroutine(TimerTick());
                        OpenAdX2Panel(this.drop);
                    });
                });
            });

            if (metaluga.IsActive)
            {
                metaluga.Stop();
            }
        }

        /// <summary>
        /// Weighted pick over the slots' SumProbability. With weights 3, 5, 2 the total is 10; a
        /// roll of 4 passes 3 (3 &lt;= 4) and stops at 8, giving index 1. A zero total makes
        /// Random.Range(0, 0) return 0, and index 0 is returned.
        /// </summary>
        private int FindRandomSlotIndex(List<ResourceData> slotList)
        {
            int maxWaight = slotList.Sum(f => f.SumProbability);
            int randomWaight = Random.Range(0, maxWaight);

            int result = 0;
            int weight = 0;
            for (int i = 0; i < slotList.Count; i++)
            {
                weight += slotList[i].SumProbability;
                if (weight <= randomWaight)
                {
                    continue;
                }
                result = i;
                break;
            }
            Debug.LogFormat("maxWaight {0} randomWeight {1} weight {2} resultIndex {3}", maxWaight, randomWaight, weight, result);
            return result;
        }

        /// <summary>
        /// A slot with one resource returns it without rolling. Otherwise the roll runs from 0 up
        /// to the slot's SumProbability and walks the running total of each resource's Probability
        /// the same way FindRandomSlotIndex does. If no running total passes the roll, index 0 is
        /// used.
        /// </summary>
        private IResourceItem GetDrop(ResourceData slot)
        {
            if (slot.ResourceList.Count == 1)
            {
                return slot.ResourceList[0];
            }
            else
            {
                int maxWaight = slot.SumProbability;
                int randomWaight = Random.Range(0, maxWaight);

                int result = 0;
                int weight = 0;
                for (int i = 0; i < slot.ResourceList.Count; i++)
                {
                    weight += slot.ResourceList[i].Probability;
                    if (weight <= randomWaight)
                    {
                        continue;
                    }
                    result = i;
                    break;
                }
                return slot.ResourceList[result];
            }
        }

        /// <summary>
        /// Counts down to the stored spin stamp plus 28800 against PFExtension.GetTimestamp,
        /// greying out the free button and refreshing the countdown text once a second. At zero or
        /// below it enables the button once, with the stop text if a free spin is running, and
        /// ends.
        /// </summary>
        IEnumerator TimerTick()
        {
            while (true)
            {
                int timer = (Main.Instance.player.Model.fortuneLastSpinStamp + 28800) - PFExtension.GetTimestamp();
                if (timer > 0)
                {
                    SetFreeBtnEnabled(false, timer.GetHourMinSecStr());
                    yield return new WaitForSeconds(1);
                }
                else
                {
                    SetFreeBtnEnabled(true, state == State.FreeRun ? LocaleData.instance.fortuneStopBtn : LocaleData.instance.fortuneSpinBtn);
                    break;
                }
            }
        }
        private void SetFreeBtnEnabled(bool value, string text)
        {
            // This toggles the Button component itself, not its GameObject, so the image stays
            // visible but greyed by the grayscale material.
            freeBtn.enabled = value;
            freeBtnImage.material = value ? null : grayscale;
            freeBtnText.text = text;
        }
        enum State
        {
            Stop, FreeRun, PayRun
        }

    }

}
