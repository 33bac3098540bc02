/*
 * Sets the panel header to the localized chapter-unlock title and makes the OK button hide the
 * manager's currently opened panel.
 */
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ChapterUnlockPanel : BasePanel
    {
        [SerializeField] private Button okBtn;
        [SerializeField] private PanelHeader title;
        public void Load(int chapterId, BaseGUIManager manager)
        {
            title.Load(LocaleData.instance.chapterUnlockTitle);

            okBtn.onClick.AddListener(() =>
            {
                manager.TryHideOpenedPanel();
            });
        }
    }
}
