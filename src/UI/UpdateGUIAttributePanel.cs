/*
 * A row of texts plus a background image; Load fills the texts in order and marks the row active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class UpdateGUIAttributePanel : MonoBehaviour
    {
        public bool active;

        /// <summary>
        /// Each value goes to the Text at the same index, so textList needs at least as many
        /// entries. Extra Texts keep their old text.
        /// </summary>
        public void Load(params string[] valueList)
        {
            active = true;
            for (int i = 0; i < valueList.Length; i++)
            {
                textList[i].text = valueList[i];
            }
        }

        public void SetBg(bool value)
        {
            bg.enabled = value;
        }

        [SerializeField]
        private List<Text> textList;
        [SerializeField]
        private Image bg;
    }
}
