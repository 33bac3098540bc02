/*
 * Shows a reward notification. Each resource in the notification's drop list fills the next
 * preconfigured DropItem slot with an icon, a count and an optional background. A handler added to
 * OnClose grants the whole resource list to the player. The close and get buttons both just hide
 * the opened panel and play the click sound, so the grant does not depend on which button was
 * pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace UI
{
    public class RewardPanel : BasePanel
    {
        #region Nested

        [Serializable]
        public class DropItem
        {
            #region Private Data

            [SerializeField]
            private GameObject obj;

            [SerializeField]
            private Text countText;

            [SerializeField]
            private Image iconImage;
            
            [SerializeField]
            private Image bg;
        

            #endregion
        
            #region Operation

            /// <summary>
            /// The scale is applied after SetNativeSize, so it is relative to the sprite's own size
            /// and does not build up over repeated loads; 0.6 on a 100 by 100 sprite gives 60 by
            /// 60.
            /// </summary>
            public void Load(int count, Sprite sprite, float scale, bool needBg)
            {
                obj.SetActive(true);
                countText.text = string.Format("x{0}", count);
                iconImage.sprite = sprite;
                iconImage.SetNativeSize();
                iconImage.rectTransform.sizeDelta *= scale;
                bg.gameObject.SetActive(needBg);
            }
            #endregion
        }

        #endregion
        
        #region Private Data

        [SerializeField]
        private Button closeBtn;

        [SerializeField]
        private Button getBtn;
        
        /// <summary>
        /// Slots in display order. Resources beyond this count are not shown, and slots with no
        /// matching resource are left untouched here.
        /// </summary>
        [SerializeField]
        private List<DropItem> dropList;

        #endregion

        #region Operation

        public void Load(NotificationData data, BaseGUIManager manager)
        {
            // Load drop
            LoadDrop(data);
            OnClose += () => 
            {
                Main.Instance.player.ApplyDrops(data.drop.ResourceList, 1, true);
            };
            // Load button
            closeBtn.onClick.AddListener(() =>
            {
                manager.TryHideOpenedPanel();
                SoundView.Instance.ButtonClick();
            });

            getBtn.onClick.AddListener(() =>
            {
                manager.TryHideOpenedPanel();
                SoundView.Instance.ButtonClick();
            });
        }

        private void LoadDrop(NotificationData data)
        {
            int i = 0;
            foreach (var drop in data.drop.ResourceList)
            {
                
                Sprite resourceSprite;
                float scale = 1;
                // Buff icons come from BuffIconLoader in the big size. Other resources use their
                // own sprite, with smaller scales for two fragment types and for Hard resources.
                if (drop.ResourceType == ResourceType.Buff)
                {
                    resourceSprite = BuffIconLoader.GetSprite(drop.TypeId, BuffIconLoader.Type.big);
                }
                else
                {
                    resourceSprite = drop.Sprite;
                    if (drop.ResourceType == ResourceType.Fragment)
                    {
                        if (drop.TypeId == FragmentTypeData.HollyBooze)
                            scale = 0.45454544f;
                        if( drop.TypeId == FragmentTypeData.RallyMonk)
                            scale = 0.6666667f;
                        
                    }
                    if (drop.ResourceType == ResourceType.Hard)
                        scale = 0.6f;
                }
                
                // The count is checked only after the sprite is chosen; once the slots run out,
                // the remaining resources are skipped.
                if (i >= dropList.Count)
                    break;
                var item = dropList[i++];
                // Only Hero resources get the background image.
                item.Load(drop.Quantity,resourceSprite, scale, drop.ResourceType==ResourceType.Hero);
            }
        }
        
        #endregion
    }
}
