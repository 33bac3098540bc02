/*
 * Shows a header text in a one-line or a two-line layout, picked by the text's length.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class PanelHeader : MonoBehaviour
    {
        [SerializeField]
        private GameObject oneLineView;

        [SerializeField]
        private GameObject twoLineView;

        [SerializeField]
        private Text oneLineText;

        [SerializeField]
        private Text twoLineText;

        [SerializeField]
        private int maxCharCountForOneLine;

        public void Load(string text)
        {
            oneLineView.SetActive(false);
            twoLineView.SetActive(false);

            // A text longer than maxCharCountForOneLine uses the two-line view; a text exactly at
            // that length still fits one line.
            if (text.Length > maxCharCountForOneLine)
            {
                twoLineView.SetActive(true);
                twoLineText.text = text;
            }
            else
            {
                oneLineView.SetActive(true);
                oneLineText.text = text;
            }
        }
    }
}
