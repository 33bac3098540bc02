/*
 * Shows the reward from a prize wheel after its ad-doubling step, as one icon with a count or as a
 * tally of several rewards by category. Each Load overload wires both buttons to hide the panel
 * through the given manager and then fills the view. The single view multiplies the stored
 * quantity. The list view sums quantities into four counters and shows only the categories with a
 * nonzero total.
 */
using PFExtensions;
using Garmerel.Native.Crossplatform;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class AdX2DropPanel : BasePanel
    {
        [SerializeField]
        Button closeBtn;
        [SerializeField]
        Button getBtn;
        [SerializeField]
        Image dropIcon;
        [SerializeField]
        Text dropCount;
        [SerializeField]
        Image dropBg;

        [SerializeField]
        Text hardDrop;
        [SerializeField]
        Text softDrop;
        [SerializeField]
        Text fragmentDrop;
        [SerializeField]
        Text buffDrop;

        /// <summary>
        /// Close and get do the same thing: each only asks the manager to hide the open panel. No
        /// reward is applied here.
        /// </summary>
        public void Load(IResourceItem drop, int multiply, BaseGUIManager manager)
        {
            closeBtn.onClick.AddListener(() =>
            {
                manager.TryHideOpenedPanel();
            });
            getBtn.onClick.AddListener(() =>
            {
                manager.TryHideOpenedPanel();
            });
            LoadDrop(drop, multiply);
        }

        public void Load(List<IResourceItem> drop, BaseGUIManager manager)
        {
            closeBtn.onClick.AddListener(() =>
            {
                manager.TryHideOpenedPanel();
            });
            getBtn.onClick.AddListener(() =>
            {
                manager.TryHideOpenedPanel();
            });
            LoadDrop(drop);
        }

        /// <summary>
        /// Shows the item's quantity times multiply, e.g. Quantity 50 with multiply 2 gives "X100".
        /// Chest and Fragment sprites keep their native size, and the background image is on only
        /// for Buff.
        /// </summary>
        private void LoadDrop(IResourceItem drop, int multiply)
        {
            // Shows the single-count block, which the list view hides.
            dropCount.transform.parent.gameObject.SetActive(true);
            dropCount.text = $"X{drop.Quantity * multiply}";
            dropIcon.sprite = drop.Sprite;
            if (drop.ResourceType == ResourceType.Chest || drop.ResourceType == ResourceType.Fragment)
            {
                dropIcon.SetNativeSize();
            }
            dropBg.enabled = drop.ResourceType == ResourceType.Buff;
        }

        /// <summary>
        /// Sums the list by category. Currency items count as hard when TypeId is 2 and as soft
        /// when it is 5; other currency ids, chests and other types add nothing. An empty list
        /// leaves every block hidden.
        /// </summary>
        public void LoadDrop(List<IResourceItem> drop)
        {
            int softCount = 0;
            int hardCount = 0;
            int fragmentCount = 0;
            int buffCount = 0;
            foreach (var item in drop)
            {
                switch (item.ResourceType)
                {
                    case ResourceType.Currency:
                        switch (item.TypeId)
                        {
                            case 2:
                                hardCount += item.Quantity;
                                break;
                            case 5:
                                softCount += item.Quantity;
                                break;
                        }
                        break;
                    case ResourceType.Fragment:
                        fragmentCount += item.Quantity;
                        break;
                    case ResourceType.Buff:
                        buffCount += item.Quantity;
                        break;
                }
            }
            // Hides the single-count block so only the tallied rows show.
            dropCount.transform.parent.gameObject.SetActive(false);
            softDrop.text = softCount.ToString();
            hardDrop.text = hardCount.ToString();
            fragmentDrop.text = fragmentCount.ToString();
            buffDrop.text = buffCount.ToString();
            // Each row's parent shows only for a positive total; the text is still set when the
            // total is zero.
            softDrop.transform.parent.gameObject.SetActive(softCount > 0);
            hardDrop.transform.parent.gameObject.SetActive(hardCount > 0);
            fragmentDrop.transform.parent.gameObject.SetActive(fragmentCount > 0);
            buffDrop.transform.parent.gameObject.SetActive(buffCount > 0);
        }
    }
}
