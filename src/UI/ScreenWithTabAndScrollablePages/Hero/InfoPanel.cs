/*
 * Shows a hero's title and description, with a close button that hides the opened panel through
 * the given manager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.ScreenWithTabAndScrollablePages.Hero
{
    public class InfoPanel : BasePanel
    {
        [SerializeField] private Text title;
        [SerializeField] private Text description;
        [SerializeField] private Button closeBtn;

        public void Load(HeroTypeData data, BaseGUIManager guiManager)
        {
            title.text = data.title;
            description.text = data.description;
            closeBtn.onClick.AddListener(() => guiManager.TryHideOpenedPanel());
        }
    }
}
