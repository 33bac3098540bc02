/*
 * Lets the player pick a rating of one to N stars and send it. Star buttons store the chosen count
 * and fill every star up to it. Send hides the panel, then opens a store page for four or more
 * stars and the support web view otherwise. Load resets the display to no filled stars and rebinds
 * all three kinds of buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class RatePanel : BasePanel
    {
        [SerializeField] private Button closeBtn;
        [SerializeField] private Button sendBtn;
        [SerializeField] private List<Button> starBtnList;
        /// <summary>
        /// Holds the last star count clicked, from 1 up to the number of star buttons. It is not
        /// reset in Load, so a reopened panel keeps the earlier choice while showing empty stars.
        /// </summary>
        private int choosedStar;

        public void Load(BaseGUIManager manager)
        {
            closeBtn.onClick.RemoveAllListeners();
            closeBtn.onClick.AddListener(() => { manager.TryHideOpenedPanel(); });

            SetStarFull(0);
            LoadStartBtn();
            LoadSendBtn();
        }

        private void LoadStartBtn()
        {
            int starCount = 1;
            foreach (var starBtn in starBtnList)
            {
                starBtn.onClick.RemoveAllListeners();
                // Copies the counter per iteration so each listener keeps its own star number; for
                // example, the third button always sets 3.
                int count = starCount;
                starBtn.onClick.AddListener(() =>
                {
                    choosedStar = count;
                    SetStarFull(choosedStar);
                });
                starCount++;
            }
        }

        /// <summary>
        /// Shows the child named "Full" on every star whose 1-based position is at most starCount,
        /// so 0 empties all stars and 3 fills the first three.
        /// </summary>
        private void SetStarFull(int starCount)
        {
            int i = 1;
            foreach (var starBtn in starBtnList)
            {
                starBtn.transform.Find("Full").gameObject.SetActive(starCount >= i);
                i++;
            }
        }

        private void LoadSendBtn()
        {
            sendBtn.onClick.RemoveAllListeners();
            sendBtn.onClick.AddListener(() =>
            {
                manager.TryHideOpenedPanel();
                // A rating of 4 or more opens a fixed store URL; lower ratings, including no
                // choice (0), open the support web view.
                if (choosedStar >= 4)
                {
                    Application.OpenURL("https://play.google.com/store/apps/details?id=com.garmerel.holytd");
                }
                else
                {
                    Main.Instance.OpenSupportWebView();
                }
            });
        }
    }
}
