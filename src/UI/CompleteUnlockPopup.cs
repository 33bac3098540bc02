/*
 * Puts a time string, already formatted by the caller, into the popup's single text field.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class CompleteUnlockPopup : BasePanel
    {
        [SerializeField] private Text time;

        public void Load(string timeStr)
        {
            time.text = timeStr;
        }
    }
}
