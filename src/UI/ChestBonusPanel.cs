/*
 * Runs the daily chest bonus panel. The close button only hides it. The get button opens a chest
 * and hands off to the chest scene. The timer text shows the time left until the bonus expires.
 */
using DorbeVans;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI
{
    public class ChestBonusPanel : BasePanel
    {
        [SerializeField] private Button closeBtn;
        [SerializeField] private Button getBtn;
        [SerializeField] private Text leftedText;

        public void Load(BonusGUIManager manager, int leftedStamp)
        {
            // Listeners are cleared before adding, so repeated Load calls leave only one handler
            // on each button.
            closeBtn.onClick.RemoveAllListeners();
            closeBtn.onClick.AddListener(() =>
            {
                SoundView.Instance.ButtonClick();
                manager.TryHideOpenedPanel();
            });

            getBtn.onClick.RemoveAllListeners();
            getBtn.onClick.AddListener(() =>
            {
                SoundView.Instance.ButtonClick();
                manager.TryHideOpenedPanel();
                // The drop list is rebuilt from scratch: first the items from opening the chest,
                // then an entry for the chest itself.
                Main.Instance.ChestDropList.Clear();

                var chestData = ChestTypeData.chestDic[8];
                Main.Instance.ChestDropList.AddRange(Main.Instance.player.OpenChest(chestData));
                Main.Instance.ChestDropList.Add(new ChestDropData(chestData));
                // The chest scene load is attached to OnClose before PlayCloseAnim is called,
                // rather than run directly.
                manager.OnClose += () => {
                    Main.Instance.TryLoadChestScene(true);
                };
                manager.PlayCloseAnim();
                Main.Instance.player.ResetDailyBonus();
            });

            SetTimer(leftedStamp);
        }

        public void SetTimer(int leftedStamp)
        {
            // Zero or negative time left hides the panel at once instead of showing the timer;
            // otherwise the value is formatted with GetDayStr.
            if (leftedStamp <= 0)
            {
                Debug.LogFormat("ChestBonusPanel Close: timer {0} < 0", leftedStamp);
                manager.TryHideOpenedPanel();
                return;
            }
            leftedText.text = leftedStamp.GetDayStr();
        }
    }
}
