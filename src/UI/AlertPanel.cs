/*
 * Alert dialog panel that fills a title, a message and yes/no buttons, and runs an optional
 * callback when its closing starts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class AlertPanel : BasePanel 
    {
        [SerializeField] private Text title;
        [SerializeField] private Text message; 
        [SerializeField] private Button yesBtn; 
        [SerializeField] private Button noBtn;

        private Action onStartCloseAnim;

        public void Load(string titleText = null, string messageText = null, Action onYesClick = null, Action onNoClick = null, Action onStartCloseAnim=null)
        {
            // Null or empty text leaves the prefab's existing title or message in place.
            if (!String.IsNullOrEmpty(titleText) && title != null)
            {
                title.text = titleText;
            }

            if (!String.IsNullOrEmpty(messageText) && message != null)
            {
                message.text = messageText;
            }

            // Listeners are replaced only when a handler is given; without one, the button keeps
            // the listeners it already had.
            if (onYesClick != null && yesBtn != null)
            {
                yesBtn.onClick.RemoveAllListeners();
                yesBtn.onClick.AddListener(()=> { onYesClick(); });
            }

            if (onNoClick != null && noBtn != null)
            {
                noBtn.onClick.RemoveAllListeners();
                noBtn.onClick.AddListener(() => { onNoClick(); });
            }

            // Overwritten on every Load, so a Load without this argument clears the previous
            // callback.
            this.onStartCloseAnim = onStartCloseAnim;   
        }

        public override void Close()
        {
            // base.Close only starts the close animation, so the callback runs as closing begins,
            // before the panel is destroyed.
            base.Close();
            if (onStartCloseAnim != null)
                onStartCloseAnim();
        }
    }
}
