/*
 * Fills a horizontally scrolling grid with items and keeps its x position between leftBound and 0.
 * leftBound is how far the grid must move left to bring its last column into view.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace UI
{
    public class ScrollRectController : MonoBehaviour
    {
        #region Private Data

        [SerializeField] private ScrollRect scroll;
        [SerializeField] private RectTransform gridRect;
        [SerializeField] private RectTransform maskRect;
        [SerializeField] private int rowCount;
        [SerializeField] private int columnCount;
        private float leftBound;


        #endregion

        #region Operation
        public RectTransform GridRect
        {
            get
            {
                return gridRect;
            }
        }
        #endregion

        #region MonoBehaviour

        void Start ()
        {
            if (maskRect != null)
                maskRect.sizeDelta = gridRect.sizeDelta;

            // If either count is zero, leftBound stays 0, which pins the grid at x = 0 in
            // OnValueChange.
            if (rowCount == 0 || columnCount == 0)
                return;

            // Columns needed minus visible columns, divided by visible columns, times grid width.
            // Example: 10 children in 2 rows with 3 columns and width 600 give (5 - 3) / 3 * 600 =
            // 400, so leftBound is -400.
            leftBound = (float)-((System.Math.Ceiling((float)gridRect.childCount / rowCount)  - columnCount) / columnCount * gridRect.sizeDelta.x);
        }

        #endregion

        #region Operation

        public void Load(List<RectTransform> items)
        {
            foreach(var item in items)
                item.SetParent(gridRect, false);
            // Scrolling is on only with more than six items.
            scroll.enabled = items.Count > 6;
        }

        public void Clear()
        {
            // Destroy takes effect at the end of the frame, so childCount still counts these
            // children until then.
            foreach (Transform child in gridRect.transform)
                Destroy(child.gameObject);
        }

        public void OnValueChange()
        {
            // Recomputed here because Load can add children after Start has run.
            if (rowCount != 0 && columnCount != 0)
                leftBound = (float)-((System.Math.Ceiling((float)gridRect.childCount / rowCount)  - columnCount) / columnCount * gridRect.sizeDelta.x);
            if (gridRect.transform.localPosition.x > 0)
                gridRect.transform.localPosition = Vector2.zero;
            if (gridRect.transform.localPosition.x < leftBound)
                gridRect.transform.localPosition = new Vector2(leftBound, gridRect.transform.localPosition.y);
        }

        #endregion
    }
}
