/*
 * Sets up the chapter map screen. Start asks the player model which chapters in chapterList are
 * open, then shows or hides each info panel and loads art and outline through DLCManager. It tints
 * locked art and wires each chapter's buttons. An open chapter's click attaches an OnClose handler
 * that loads its map, then plays the close animation; a locked one opens the unlock panel. The
 * last open chapter in list order decides its click animation and the scroll position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UI.Tutorial;

namespace UI
{
    public class ChapterGUIManager : BaseGUIManager
    {
        [SerializeField] private Image sea;
        [SerializeField] private Image clouds;
        [SerializeField] private Material grayscaleMaterial;
        [SerializeField] private ScrollRect scroll;
        [SerializeField] private Image scrollContainer;

        [SerializeField] private List<ChapterItem> chapterList = new List<ChapterItem>();

        public ScrollRect Scroll
        {
            get
            {
                return this.scroll;
            }
        }

        public List<ChapterItem> ChapterList
        {
            get
            {
                return chapterList;
            }
        }

        protected override void Start()
        {
            base.Start();

            // Stays on the first item when no chapter is open, so chapterList must not be empty.
            var lastAvailableChapter = chapterList[0];

            foreach (var chapterItem in chapterList)
            {
                var isChapterOpen = Main.Instance.player.Model.IsChapterOpen(chapterItem.id);

                ChapterData chapterData;
                // TryGetValue leaves chapterData null for an unknown id, which takes the
                // hidden-info branch.
                ChapterData.ChapterDic.TryGetValue(chapterItem.id, out chapterData);
            
                if (chapterData != null && isChapterOpen && chapterItem.info != null)
                {
                    chapterItem.info.SetActive(true);
                    chapterItem.title.text = chapterData.Title;
                }
                else if (chapterItem.info != null)
                {
                    chapterItem.info.SetActive(false);
                }

                chapterItem.view.sprite = DLCManager.LoadSprite("chapter" + chapterItem.id);
                chapterItem.view.SetNativeSize();

                if (chapterItem.outline != null)
                {
                    chapterItem.outline.enabled = isChapterOpen;
                    chapterItem.outline.sprite = DLCManager.LoadSprite("chapterOutline" + chapterItem.id);
                    chapterItem.outline.SetNativeSize();
                }

                if (isChapterOpen)
                {
                    // List order matters: the last open item in chapterList wins, not the highest
                    // id.
                    lastAvailableChapter = chapterItem;
                }

                if (!isChapterOpen)
                {
                    chapterItem.view.color = new Color(120/255f, 97/255f, 73/255f);
                }

                if (chapterItem.btnList.Count > 0)
                {
                    foreach (var btn in chapterItem.btnList)
                    {
                        btn.onClick.RemoveAllListeners();
                        // isChapterOpen and chapterItem are fresh per iteration, so each listener
                        // keeps the state its chapter had when Start ran.
                        btn.onClick.AddListener(() =>
                        {
                            if (isChapterOpen)
                            {
                                // Attached before PlayCloseAnim, so the handler is in place when
                                // OnClose fires.
                                OnClose += delegate
                                {
                                    Main.Instance.ChapterId = chapterItem.id;
                                    Main.Instance.LoadMapScene();
                                    Main.Instance.player.TrySaveChapterWasClikedOnChapterScene(chapterItem.id);
                                };
                                PlayCloseAnim();
                            }
                            else
                            {
                                OpenChapterUnlockPanel(chapterItem.id);
                            }
                        });
                    }
                }
            }


            clouds.sprite = DLCManager.LoadSprite("clouds");
            clouds.SetNativeSize();
            sea.sprite = DLCManager.LoadSprite("sea");
            sea.SetNativeSize();

            ScenarioFactory.TryStart(this);

            this.navigationPanel.BackBtn.gameObject.SetActive(false);

            if (lastAvailableChapter.clickedAnimator != null)
            {
                // The click animation plays only while this chapter's id is missing from the saved
                // list of clicked chapters.
                lastAvailableChapter.clickedAnimator.enabled =
                       !Main.Instance.player.Model.chapterWasClikedOnChapterSceneList.Contains(lastAvailableChapter.id);

            }

            // Only chapters 4 and 5 shift the scroll container vertically, keeping its x; other
            // ids keep its scene position.
            if (lastAvailableChapter.id == 4)
            {
                this.scrollContainer.transform.localPosition = new Vector2(this.scrollContainer.transform.localPosition.x, 811);
            }
            else if (lastAvailableChapter.id == 5)
            {
                this.scrollContainer.transform.localPosition = new Vector2(this.scrollContainer.transform.localPosition.x, 1310);
            }
        }

        /// <summary>
        /// Ignores back while interaction is locked; otherwise it only tries to hide an open panel,
        /// since Start hides the back button.
        /// </summary>
        public override void OnBackClick()
        {
            if (IteractionLocked)
            {
                return;
            }

            TryHideOpenedPanel();
        }

        /// <summary>
        /// Serializable, so each chapter's id, images, animator, info and buttons are set in the
        /// inspector; outline, clickedAnimator and info may be null.
        /// </summary>
        [System.Serializable]
        public class ChapterItem
        {
            [SerializeField]
            public int id;
            [SerializeField]
            public Image view;
            [SerializeField]
            public Image outline;
            [SerializeField]
            public Animator clickedAnimator;
            [SerializeField]
            public GameObject info;
            [SerializeField]
            public Text number;
            [SerializeField]
            public Text title;
            [SerializeField]
            public List<Button> btnList = new List<Button>();
        }
    }
}
