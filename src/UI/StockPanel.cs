/*
 * Shows a timed bank offer. Load picks one bank item from the action data, fills the texts, price
 * and drop slots, and wires the close, buy and go-to-bank buttons. It also starts a timer that
 * ticks once a second and closes the panel when the offer runs out. A purchase arrives through
 * OnPurchaseSuccess, which hides the map's offer button and closes the panel. The OnClose handler
 * then logs the offer, marks it shown and, after a purchase, tries to load the chest scene.
 */
using PFExtensions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class StockPanel : BasePanel
    {
        public void Load(BankActionData data, BaseGUIManager manager, bool forceOpen = false)
        {
            this.data = data;

            var player = Main.Instance.player;
            stockBankLevel = player.Model.BankAction.GetActionLevel(data);

            // A null data returns here, with no listeners, timer or close handler set up.
            if (data == null) return;
            Debug.LogFormat("StockPanel: type {0} price {1}", data.title, stockBankLevel);

            this.manager = manager;

            if (character != null)
            {
                character.sprite = CharacterIconLoader.GetSprite(data.character.id);
                character.SetNativeSize();

                // The sprite's native size is scaled by characterScale, so 200x300 becomes
                // 160x240.
                var oldSize = character.GetComponent<RectTransform>().sizeDelta;

                character.GetComponent<RectTransform>().sizeDelta = new Vector2(oldSize.x * characterScale, oldSize.y * characterScale);

                // For character id 22 the pivot is lowered and SetNativeSize runs again, which
                // resets the size and drops the 0.8 scale for that sprite.
                if (data.character.id == 22)
                {
                    var rt = character.GetComponent<RectTransform>();

                    rt.pivot = new Vector2(rt.pivot.x, 0.35f);

                    character.SetNativeSize();
                }
            }

            closeBtn.onClick.RemoveAllListeners();
            closeBtn.onClick.AddListener(() =>
            {
                SoundView.Instance.ButtonClick();
                manager.TryHideOpenedPanel();
            });

            BankTypeData bankData = null;

            // A stored level indexes bankItemList directly, and an out-of-range level leaves
            // bankData null. A negative level falls back to the middle item: 5 items give index 2,
            // while an empty list gives index 0, which fails the bounds check and also leaves
            // null.
            if (stockBankLevel >= 0)
            {
                if (data.bankItemList.Count > stockBankLevel)
                {
                    bankData = data.bankItemList[stockBankLevel];
                }
            }
            else
            {
                stockBankLevel = data.bankItemList.Count / 2;

                if (data.bankItemList.Count > stockBankLevel)
                {
                    bankData = data.bankItemList[stockBankLevel];
                }
            }

            if (bankData != null)
            {
                title.text = bankData.title;
                description.text = bankData.description;
            }

            // The buy button and price appear only when the chosen item has at least one resource
            // to drop. Otherwise both are hidden and no slots are loaded.
            if (bankData != null && bankData.drop.ResourceList.Count > 0)
            {
                if (buyBtn != null)
                {
                    buyBtn.gameObject.SetActive(true);
                }
                if (price != null)
                {
                    price.gameObject.SetActive(true);
                }

                if (buyBtn != null)
                {
                    buyBtn.onClick.RemoveAllListeners();
                    buyBtn.onClick.AddListener(() =>
                    {
                        SoundView.Instance.ButtonClick();
                        // The purchase result does not come back through this handler;
                        // OnPurchaseSuccess is the path that closes the panel.
                        Main.Instance.purchaser.BuyProductID(bankData.packId);
                    });
                }

                if (price != null)
                {
                    price.text = Main.Instance.purchaser.GetPriceString(bankData.packId);
                }

                LoadDrop(bankData);
            }
            else
            {
                if (buyBtn != null)
                {
                    buyBtn.gameObject.SetActive(false);
                }
                if (price != null)
                {
                    price.gameObject.SetActive(false);
                }
            }

            if (toBankBtn != null)
            {
                toBankBtn.onClick.RemoveAllListeners();
                toBankBtn.onClick.AddListener(() =>
                {
                    SoundView.Instance.ButtonClick();
                    // Both close animations start, and the bank scene opens on the chest tab only
                    // once the manager's OnClose fires.
                    manager.PlayCloseAnim();
                    PlayCloseAnim();

                    manager.OnClose += () =>
                    {
                        Main.Instance.LoadBankScene(Main.BankTabState.chest);
                    };
                });
            }

            StartCoroutine(StockTimerTick());

            // Runs on every close, whether or not anything was bought. The log gets the item id,
            // or 0 when no item was chosen, and the action is marked shown.
            OnClose += () =>
            {
                Main.Instance.LogManager.ProcessStockLog(bankData == null ? 0 : bankData.id, Main.Instance.StockPurchase);

                player.Model.BankAction.OnShowStock(data);
                
                if (purchaseSucces)
                {
                    Main.Instance.TryLoadChestScene(true);                   
                }
            };
        }

        [Serializable]
        public class DropItem
        {
            [SerializeField]
            private GameObject obj;
            [SerializeField]
            private Text countText;
            [SerializeField]
            private Image iconImage;
            [SerializeField]
            private Image bg;

            /// <summary>
            /// The icon is set to native size and then scaled, so a 100x100 sprite with scale 0.6
            /// becomes 60x60. The background shows only when needBg is true.
            /// </summary>
            public void Load(int count, Sprite sprite, float scale, bool needBg)
            {
                obj.SetActive(true);
                countText.text = string.Format("x{0}", count);
                iconImage.sprite = sprite;

                iconImage.SetNativeSize();
                iconImage.rectTransform.sizeDelta *= scale;

                bg.gameObject.SetActive(needBg);
            }
        }

        /// <summary>
        /// manager must be a MapGUIManager here or the cast throws. For action id 6 the level-lose
        /// offer button is hidden; for any other id the general offer button is hidden. The flag
        /// set below is read by the OnClose handler from Load.
        /// </summary>
        public void OnPurchaseSuccess(string packId)
        {
            Debug.LogFormat("StockPanel.OnPurchaseSuccess");

            if (data.id == 6)
            {
                ((MapGUIManager)manager).levelLoseStockBtn.gameObject.SetActive(false);
            }
            else
            {
                ((MapGUIManager)manager).stockBtn.gameObject.SetActive(false);
            }

            purchaseSucces = true;

            manager.TryHideOpenedPanel();
        }

        private IEnumerator StockTimerTick()
        {
            while (true)
            {
                // When showDate is false, the timer's parent object is hidden on every tick while
                // the loop keeps running.
                if (data.showDate)
                {
                    SetTimer();
                }
                else
                {
                    timer.transform.parent.gameObject.SetActive(false);
                }

                yield return new WaitForSeconds(1);
            }
        }

        /// <summary>
        /// Closes the panel when the stock's remaining time is 0 or less. Otherwise it shows the
        /// time with days folded into hours, so 90061 seconds reads as 25 h 1 min 1 s.
        /// </summary>
        private void SetTimer()
        {
            int leftedTimeInt = Main.Instance.player.Model.BankAction.StockLeftedTime(data);

            if (leftedTimeInt <= 0)
            {
                Debug.LogFormat("StockPanel Close: timer {0} < 0", leftedTimeInt);
                manager.TryHideOpenedPanel();
                return;
            }
            var leftedTime = leftedTimeInt.GetUtcDateTime().Subtract(PFExtension.UNIX_EPOCH);
            timer.text = String.Format(LocaleData.instance.commonHourMinSecFormat, leftedTime.Days * 24 + leftedTime.Hours, leftedTime.Minutes, leftedTime.Seconds);
        }

        /// <summary>
        /// Fills the drop slots in list order. Buffs use the big buff icon, and other resources use
        /// their own sprite, with fixed scale factors for two fragment types and for soft currency.
        /// A hero drop loads heroPanel and replaces the character image at native size. When the
        /// slots run out, the next drop is still examined, and can still update heroPanel, before
        /// the loop breaks. Only hero slots show a background.
        /// </summary>
        private void LoadDrop(BankTypeData bankData)
        {
            int i = 0;
            foreach (var drop in bankData.drop.ResourceList)
            {
                Sprite sprite;
                float scale = 1;

                if (drop.ResourceType == ResourceType.Buff)
                {
                    sprite = BuffIconLoader.GetSprite(drop.TypeId, BuffIconLoader.Type.big);
                }
                else
                {
                    sprite = drop.Sprite;

                    if (drop.ResourceType == ResourceType.Fragment)
                    {
                        if (drop.TypeId == FragmentTypeData.HollyBooze)
                        {
                            scale = 0.45454544f;
                        }
                        if (drop.TypeId == FragmentTypeData.RallyMonk)
                        {
                            scale = 0.6666667f;
                        }
                    }

                    if (drop.ResourceType == ResourceType.Currency_Soft)
                    {
                        scale = 0.6f;
                    }

                    if (drop.ResourceType == ResourceType.Hero)
                    {
                        if (heroPanel != null)
                        {
                            heroPanel.Load(HeroTypeData.HeroTypeDic[drop.TypeId], manager);

                            character.sprite = HeroIconLoader.GetSprite(drop.TypeId, HeroIconLoader.Type.big);
                            character.SetNativeSize();
                        }
                    }
                }

                if (i >= dropList.Count)
                {
                    break;
                }

                var dropItem = dropList[i];
                i++;

                dropItem.Load(drop.Quantity, sprite, scale, drop.ResourceType == ResourceType.Hero);
            }
        }

        /// <summary>
        /// Shrinks the character sprite from its native size in Load.
        /// </summary>
        private const float characterScale = 0.8f;

        [SerializeField]
        private Button closeBtn;
        [SerializeField]
        private Button buyBtn;
        [SerializeField]
        private Button toBankBtn;
        [SerializeField]
        private Text title;
        [SerializeField]
        private Text description;
        [SerializeField]
        private Text timer;
        [SerializeField]
        private Text price;
        [SerializeField]
        private Image character;
        [SerializeField]
        private List<DropItem> dropList;
        [SerializeField]
        private StockHeroPanel heroPanel;

        private BankActionData data;
        /// <summary>
        /// Index into bankItemList; set to the middle index when the stored level is negative.
        /// </summary>
        private int stockBankLevel;
        private bool purchaseSucces = false;
    }
}
