/*
 * A debug grid row that adds a typed amount of one currency or fragment to the player and then
 * runs the owner's refresh callback. Input that does not parse adds 0, and negative input such as
 * "-10" passes through as is.
 */
using System;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class DebugResourcesGUlItem : MonoBehaviour
    {
        [SerializeField]
        Text currencyTitle;
        [SerializeField]
        Button addMoneyButton;
        [SerializeField]
        Text countInputText;

        public void Load(CurrencyTypeData currencyType, Action callback = null)
        {
            currencyTitle.text = currencyType.title;
            addMoneyButton.onClick.AddListener(() =>
            {
                int count = 0;
                // A failed parse sets count to 0, so the player call still runs with zero.
                int.TryParse(countInputText.text, out count);
                Main.Instance.player.ManualApplyCurrencyDrop(currencyType.id, count);
                if (callback != null)
                {
                    callback();
                }
            });
        }
        public void Load(FragmentTypeData fragmentType, Action callback = null)
        {
            currencyTitle.text = fragmentType.title;
            addMoneyButton.onClick.AddListener(() =>
            {
                int count = 0;
                int.TryParse(countInputText.text, out count);
                Main.Instance.player.ManualApplyFragmentDrop(fragmentType.id, count);
                if (callback != null)
                {
                    callback();
                }
            });
        }
    }
}
