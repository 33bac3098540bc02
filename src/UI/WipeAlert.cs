/*
 * Alert whose OK button runs the given callback once: the handler removes all of the button's
 * listeners, itself included, before calling it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class WipeAlert : BasePanel
    {
        [SerializeField] private Button okBtn;

        public void Load(Action OnCancel)
        {
            okBtn.onClick.RemoveAllListeners();
            okBtn.onClick.AddListener(() =>
            {
                okBtn.onClick.RemoveAllListeners();
                OnCancel();
            });
        }
    }
}
