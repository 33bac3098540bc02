/*
 * Simple alert with a title and a message whose ok and close buttons both hide the panel through
 * the given manager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class SmallAlertPanel : BasePanel
    {
        [SerializeField]
        private Text title;
        [SerializeField]
        private Text message;

        [SerializeField]
        private Button okBtn;
        [SerializeField]
        private Button closeBtn;

        public void Load(string titleText, string messageText, BaseGUIManager manager)
        {
            title.text = titleText;
            message.text = messageText;

            // Listeners are cleared first, so loading the panel again with a different manager
            // does not leave older handlers in place.
            okBtn.onClick.RemoveAllListeners();
            okBtn.onClick.AddListener(() => manager.TryHideOpenedPanel());

            closeBtn.onClick.RemoveAllListeners();
            closeBtn.onClick.AddListener(() => manager.TryHideOpenedPanel());
        }
    }
}
