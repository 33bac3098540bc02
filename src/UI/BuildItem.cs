using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// One tower in the build panel: its icon and first-stage price. A click asks the panel to
    /// confirm the build, then runs OnClick.
    /// </summary>
    public class BuildItem : MonoBehaviour
    {
        [SerializeField] private Image icon;
        [SerializeField] private Button button;
        [SerializeField] private CurrencyIconLoader priceIcon;
        [SerializeField] private Text priceLabel;

        public Action OnClick;

        public TowerTypeData Data { get; private set; }

        public void Load(TowerTypeData data, BuildPanel panel)
        {
            Data = data;
            icon.sprite = TowerIconLoader.GetSprite(data.Id, TowerIconLoader.Type.big);
            icon.SetNativeSize();
            priceIcon.ShowFirst(data.price[0], priceLabel);

            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                if (!panel.OnItemClick(this))
                    return;
                if (OnClick != null)
                    OnClick();
            });
        }

        /// <summary>
        /// Red marks a price the level inventory cannot pay yet.
        /// </summary>
        public void UpdateView(bool canPay)
        {
            priceLabel.color = canPay ? Color.white : Color.red;
        }
    }
}
