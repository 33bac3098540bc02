/*
 * Two-state switch for settings: Load sets the on/off visuals at once and then hooks the Toggle,
 * so later changes call the given callback and play the "SwitchOn" or "SwitchOff" animator
 * trigger.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class OptionsPanelSwitch : MonoBehaviour
    {
        [SerializeField]
        private Toggle toggle;
        [SerializeField]
        private GameObject on;
        [SerializeField]
        private GameObject off;
        [SerializeField]
        private Text onText;
        [SerializeField]
        private Text offText;
        [SerializeField]
        private Animator switchAnim;

        /// <summary>
        /// The initial state is applied without animation. isOn is assigned before the listener is
        /// added, so this assignment does not fire onValueChange. Each call adds one more listener
        /// to the toggle.
        /// </summary>
        public void Load(bool isOn, Action<bool> onValueChange)
        {
            if (isOn)
            {
                SetOn();
            }
            else
            {
                SetOff();
            }

            toggle.isOn = isOn;

            toggle.onValueChanged.AddListener(
                value =>
                    {
                        if (onValueChange != null)
                        {
                            onValueChange(value);
                        }

                        if (value)
                        {
                            AnimateOn();
                        }
                        else
                        {
                            AnimateOff();
                        }
                    });
        }

        private void SetOn()
        {
            on.SetActive(true);
            off.SetActive(false);
            
            // Text is shown or hidden by scaling to one or to zero, not by deactivating it.
            onText.transform.localScale = Vector2.one;
            offText.transform.localScale = Vector2.zero;
        }

        private void SetOff()
        {
            on.SetActive(false);
            off.SetActive(true);

            onText.transform.localScale = Vector2.zero;
            offText.transform.localScale = Vector2.one;
        }

        private void AnimateOn()
        {
            switchAnim.enabled = true;
            switchAnim.SetTrigger("SwitchOn");
        }

        private void AnimateOff()
        {
            switchAnim.enabled = true;
            switchAnim.SetTrigger("SwitchOff");
        }
    }
}
