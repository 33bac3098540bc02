/*
 * Shows one buff slot on the start-level screen, with a price coloured by affordability, an icon
 * and the owned count, and opens a purchase popup when clicked. After a purchase made in that
 * popup, its callback refreshes this slot and plays the size animation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class StartLevelBuffItem : MonoBehaviour
    {
        [SerializeField] private Text currencyPrice;
        [SerializeField] private Button button;
        [SerializeField] private Image icon;
        [SerializeField] private Text count;
        [SerializeField] private GameObject[] bought;
        [SerializeField] private GameObject[] selected;
        [SerializeField] private CurrencyIconLoader currencyIcon;
        [SerializeField] private Animator sizeAnimator;
        private bool isSelected = false;
        
        public BuffTypeData Data { get; private set; }
        /// <summary>
        /// Read live from the player model on every access, so it always reflects the latest
        /// purchase.
        /// </summary>
        public int Count => Main.Instance.player.model.GetCurrentCount(Data);

        public void Load(BuffTypeData data, MapGUIManager manager)
        {
            Data = data;
            currencyIcon.ShowFirst(data.technologyPrice, currencyPrice);
            icon.sprite = BuffIconLoader.GetSprite(data.id, BuffIconLoader.Type.big);
            
            // Listeners are added here rather than replaced, so each further Load call on the same
            // item adds another click handler.
            button.onClick.AddListener(
                () =>
                {
                    SoundView.Instance.ButtonClick();
                    
                    // The popup is positioned from this slot's position, and its callback runs
                    // only after a successful purchase.
                    manager.OpenSmallPanel<SmallPanelManager>("GUI/StartLevelBuyPanel", true).Load(data, transform.position, manager, () =>
                    {
                        UpdateView();
                        sizeAnimator.SetTrigger("Animate");
                    });
                }
            );
            
            UpdateView();
        }

        private void UpdateView()
        {
            // The price turns red when the player cannot pay it, and white otherwise.
            currencyPrice.color = Main.Instance.player.model.HasPrice(Data.technologyPrice.ResourceList) ? Color.white : Color.red;
            
            
            var countValue = Count;
            if (countValue > 0)
            {
                // The count's parent object is shown only for a positive count, and hidden for
                // zero or below.
                count.transform.parent.gameObject.SetActive(true);
                count.text = countValue.ToString();
            }
            else
            {
                count.transform.parent.gameObject.SetActive(false);
            }
        }
    }
}
