/*
 * Offers to unlock a tower type by paying its technology price. Load shows the preview, the price
 * and the research time, then wires the close and unlock buttons. When the player cannot pay, the
 * panel closes and UpgradeAlert opens. After a successful unlock, the manager reloads the tower's
 * root type once the panel has closed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using PFExtensions;

namespace UI
{
    public class UnlockTowerAlert : BasePanel
    {
        public void Load(TowerTypeData data, UpdateGUIManager manager)
        {
            previewIcon.sprite = TowerIconLoader.GetSprite(data.Id, TowerIconLoader.Type.preview);
            previewIcon.SetNativeSize();

            currencyIcon.ShowFirst(data.technologyPrice, currencyCount, 1);

            var timeInt = data.technologyTime;
            var timeUTC = timeInt.GetUtcDateTime();
            var timeOffset = timeUTC.Subtract(PFExtension.UNIX_EPOCH);
            // Days are folded into hours, so a research time of 2 days 5 h shows as 53 h.
            time.text = string.Format(LocaleData.instance.commonHourMinSecFormat, timeOffset.Days * 24 + timeOffset.Hours, timeOffset.Minutes, timeOffset.Seconds);

            closeBtn.onClick.AddListener(() =>
            {
                manager.TryHideOpenedPanel();
            });

            unlockBtn.onClick.AddListener(() =>
            {
                // The price is checked before Unlock. If the player cannot pay, UpgradeAlert is
                // queued on this panel's close with a timestamp of 0.
                bool hasPrice = Main.Instance.player.Model.HasPrice(data.technologyPrice.ResourceList, 1);
                if (!hasPrice)
                {
                    manager.TryHideOpenedPanel();

                    OnClose += () =>
                    {
                        manager.OpenPanel<UpgradeAlert>("GUI/UpgradeAlert", true, true).Load(new UpgradeData(data, 0), manager);
                    };
                    return;
                }

                // A failed Unlock after a passed price check leaves this panel open with nothing
                // else changed.
                if (!Main.Instance.player.Unlock(data))
                {
                    return;
                }

                manager.TryHideOpenedPanel();

                OnClose += () =>
                {
                    manager.Load(data.rootTypeId);
                };
            });
        }

        [SerializeField]
        private Image previewIcon;
        [SerializeField]
        private Text currencyCount;
        [SerializeField]
        private CurrencyIconLoader currencyIcon;
        [SerializeField]
        private Text time;
        [SerializeField]
        private Button closeBtn;
        [SerializeField]
        private Button unlockBtn;
    }
}
