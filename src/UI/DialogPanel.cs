using PFExtensions;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI {
    /// <summary>
    /// Диалоговая панель
    /// </summary>
    public class DialogPanel : BasePanel {
        /// <summary>
        /// Колбек закрытия одной фразы диалогового окна. Не смотреть название :)
        /// </summary>
        public Action OnPhraseClose = null;

        /// <summary>
        /// Портрэт персонажа
        /// </summary>       
        [SerializeField]
        private Image character = null;
        /// <summary>
        /// Заголовок сообщения
        /// </summary>       
        [SerializeField]
        private Text title = null;
        /// <summary>
        /// Текст сообщения
        /// </summary>       
        [SerializeField]
        private Text message = null;
        /// <summary>
        /// Кнопка показа следующей фразы/ завершения диалога
        /// </summary>        
        [SerializeField]
        private Button nextBtn = null;
        /// <summary>
        /// Кнопка Skip диалога
        /// </summary>
        public Button SkipBtn { get; private set; }
        /// <summary>
        /// Элементы, переворачивающиеся при перевороте диалогбокса.
        /// </summary>
        [SerializeField]
        private Transform flipper = null;
        [SerializeField]
        private Transform[] unflippable = null;

        [SerializeField]
        private RectTransform bubbleTransform = null;
        [SerializeField]
        private RectTransform bubbleBgTransform = null;

        /// <summary>
        /// текущ. фраза
        /// </summary>
        private int currentPhraseIndex = 0;
        /// <summary>
        /// данные диалога
        /// </summary>
        private DialogData data = null;
        /// <summary>
        /// Списки времени затраченного на чтение фраз внутри одного сообщения
        /// </summary>
        private List<int> readingTimeList = new List<int>();
        /// <summary>
        /// полное закрытие панели
        /// </summary>
        private bool isCompleteClose = false;
        /// <summary>
        /// Таймштамп начала чтения
        /// </summary>
        private int startTimeStamp = 0;
        /// <summary>
        /// Анимационный элемент выражаемый в интерфейсе
        /// </summary>
        private CharacterAddLoader add = null;
        /// <summary>
        /// Загрузка диалогового сообщения.
        /// </summary>
        /// <param name="data">данные диалога</param>
        /// <param name="manager">Система управления меню</param>
        /// <param name="needSkipBtn">показать кнопку skip</param>
        public void Load(DialogData data, BaseGUIManager manager, bool needSkipBtn = true) {
            this.data = data;
            this.manager = manager;

            // The first phrase is shown here and the index moved past it, so currentPhraseIndex
            // always points at the next phrase to show and the current one is currentPhraseIndex -
            // 1.
            LoadPhrase(data.phraseList[currentPhraseIndex]);
            currentPhraseIndex++;

            // Load adds this listener without removing earlier ones, so calling Load twice on the
            // same panel would advance two phrases per click.
            nextBtn.onClick.AddListener(() => {
                //защита от повторного нажатия
                if (manager.IteractionLocked) {
                    return;
                }
                TryLoadNextPhrase();
            });

            if (needSkipBtn) {
                // The skip button is parented to the panel's parent, not to the panel, so flipping
                // or animating the dialog box does not move it; it is destroyed only on a complete
                // close.
                SkipBtn = Instantiate(Main.Instance.Prefabs.GetGui("GUI/DialogSkipBtn"))
                    .GetComponent<Button>();
                SkipBtn.transform.SetParent(transform.parent, false);
                SkipBtn.onClick.AddListener(() => {
                    manager.TryHideOpenedPanel();

                    //лог скипа диалога
                    Main.Instance.LogManager.ProcessDialogSkipLog(data.id);
                });
            }

            // Reading time of the first phrase starts when the open animation ends, not when Load
            // is called.
            OnOpen += () => {
                startTimeStamp = PFExtension.GetTimestamp();
            };
        }

        /// <summary>
        /// Попытаться загрузить следующую фразу.
        /// </summary>
        private void TryLoadNextPhrase() {            
            SoundView.Instance.ButtonClick();

            // With no phrase left, a click closes the whole panel instead of loading another
            // phrase.
            if (currentPhraseIndex > data.phraseList.Count - 1) {
                manager.TryHideOpenedPanel();
                return;
            }

            // The next phrase is loaded only after the close animation of the current one
            // finishes, via OnCloseAnimFinish, so the text never changes while the bubble is
            // visible.
            OnPhraseClose += () => {
                LoadPhrase(data.phraseList[currentPhraseIndex]);
                currentPhraseIndex++;
                PlayOpenAnim();
                // Records the time spent on the phrase just closed and restarts the timer for the
                // new one.
                AddReadingTime();
            };

            // Must run before the index changes, since PlayCloseAnim picks its trigger from the
            // phrase at currentPhraseIndex - 1.
            PlayCloseAnim();
        }

        /// <summary>
        /// Загрузить фразу.
        /// </summary>
        private void LoadPhrase(DialogData.PhraseData data) {
            SetFlip(data.side == DialogData.PhraseData.Side.left);
            character.sprite = CharacterIconLoader.GetSprite(data.characterId);
            character.SetNativeSize();

            GameObject charAdd = Main.Instance.Prefabs.GetCharAdd("GUI/CharAdd/CharAdd" + data.characterId);

            // Only one character add-on exists at a time; the previous speaker's one is destroyed
            // before the new one is created.
            if(add) {
                Destroy(add.gameObject);
            }

            if(charAdd) {
                add = Instantiate(charAdd, character.transform).GetComponent<CharacterAddLoader>();
            }

            title.text = CharacterData.itemDic[data.characterId].name;
            message.text = data.text;

            // Default bubble offset; characters 5 and 4 override it.
            Vector2 position = new Vector2(-400, 50);

            if (data.characterId == 5) {
                position = new Vector2(-200, 50);
            } else if (data.characterId == 4) {
                position = new Vector2(-400, -50);
            }

            // Bubble position

            bubbleTransform.localPosition = position;

            // Bubble scale

            Canvas.ForceUpdateCanvases();

            int lineCount = message.cachedTextGenerator.lineCount;
            float lineSpacing = message.lineSpacing;
            int fontSize = message.fontSize;

            // Example: 3 lines, spacing 1 and font size 30 give (3 + 1) * 30 + 100 = 220 for the
            // bubble height; width is kept.
            float size = (lineCount + lineSpacing) * fontSize + 100;
            bubbleBgTransform.sizeDelta = new Vector2(bubbleBgTransform.sizeDelta.x, size);
        }

        /// <summary>
        /// Переворот диалогбокса вдоль его оси. Диалоговые окна перед и после которых имя говорившего
        /// находится в левой части окна должны быть перевернуты на сто восемьдесят градусов вдоль своей оси.
        /// </summary>
        /// <param name="isFliped"></param>
        private void SetFlip(bool isFliped) {
            // A scale of -1 on x mirrors the box; the unflippable items get the same scale, so
            // mirrored twice they read normally.
            flipper.localScale = new Vector2(isFliped ? -1 : 1, 1);

            foreach(Transform item in unflippable)  {
                item.localScale = new Vector2(isFliped ? -1 : 1, 1);
            }
        }

        /// <summary>
        /// Добавить в лист затраченное время на прочтение фразы.
        /// </summary>
        private void AddReadingTime() {
            int time = PFExtension.GetTimestamp();
            // Stores milliseconds or seconds as returned by GetTimestamp, measured since the
            // previous phrase ended or the panel opened.
            readingTimeList.Add(time - startTimeStamp);
            startTimeStamp = time;
        }

        /// <summary>
        /// Вызывается по окончанию анимации открытия панели.
        /// </summary>
        public override void OnOpenAnimFinish() {
            manager.IteractionLocked = false;

            if(OnOpen != null) {
                OnOpen();
            }

            // OnOpen fires once per open; later handlers must be re-added.
            OnOpen = null;
        }

        /// <summary>
        /// Вызывается по окончанию анимации закрытия панели.
        /// </summary>
        public override void OnCloseAnimFinish() {
            manager.IteractionLocked = false;

            // isCompleteClose separates closing the whole panel from the per-phrase close
            // animation, which shares this callback.
            if(isCompleteClose) {
                if(OnClose != null) {
                    OnClose();
                }

                OnClose = null;

                if(SkipBtn != null) {
                    Destroy(SkipBtn.gameObject);
                }
            } else {
                if(OnPhraseClose != null) {
                    OnPhraseClose();
                }

                OnPhraseClose = null;
            }
        }

        /// <summary>
        /// Играть анимацию открытия.
        /// </summary>
        public override void PlayOpenAnim() {
            openAnimator.SetTrigger(data.phraseList[currentPhraseIndex - 1].side == DialogData.PhraseData.Side.right ? "RightOpen" : "LeftOpen");
            manager.IteractionLocked = true;
        }

        /// <summary>
        /// Играть анимацию закрытия.
        /// </summary>
        public override void PlayCloseAnim() {
            openAnimator.SetTrigger(data.phraseList[currentPhraseIndex - 1].side == DialogData.PhraseData.Side.right ? "RightClose" : "LeftClose");

            if(add) {
                add.Animate();
            }

            manager.IteractionLocked = true;
        }

        /// <summary>
        /// Закрыть панель.
        /// </summary>
        public override void Close() {
            // Set before base.Close so the close animation callback takes the full-close branch.
            isCompleteClose = true;
            base.Close();

            if(add) {
                add.Animate();
            }

            // Records the time of the phrase on screen when closing, including a skip.
            AddReadingTime();

            // Pads the list with zeros for phrases never reached, so the saved array always has
            // one entry per phrase.
            for(int i = 0; i < data.phraseList.Count; i++) {
                if(i > readingTimeList.Count - 1) {
                    readingTimeList.Add(0);
                }
            }

            Main.Instance.player.SaveDialogShown(data.id, readingTimeList.ToArray());
        }
    }
}
