/*
 * Fades a grid item's graphics and outlines according to how far its background lies outside a
 * page rectangle. Awake gathers every MaskableGraphic and Outline below it and makes them
 * transparent. Run stores the background, the page corners and a speed. Update then sets the alpha
 * each frame, or full opacity until Run has been called.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI {
    public class GridItemAlphaAnimator : MonoBehaviour {
        private List<MaskableGraphic> maskableList = new List<MaskableGraphic>();
        private List<Outline> outlineList = new List<Outline>();

        private RectTransform bgRectTransform = null;

        private float maskSmoothMaxLength = 0;

        private Vector3[] backgroundRect = new Vector3[4];
        private Vector3[] pageRect;

        private bool isInit = false;
        private float speed = 0;
        private float offset = 0;

        public void Run(RectTransform bgRectTransform, Vector3[] pageRect, float speed) {
            this.speed = speed;
            this.bgRectTransform = bgRectTransform;
            this.pageRect = pageRect;
            isInit = true;
            // Run disables the component, so the fade in Update runs only once something enables
            // it again.
            enabled = false;
        }

        private void Awake() {
            maskableList.AddRange(GetComponentsInChildren<MaskableGraphic>(true));
            outlineList.AddRange(GetComponentsInChildren<Outline>(true));

            SetAlpha(0);
        }

        private void Update() {
            if(!isInit) {
                SetAlpha(1);
                return;
            }

            bgRectTransform.GetWorldCorners(backgroundRect);

            Vector3 rectLeftBottom = pageRect[0];
            Vector3 rectRightTop = pageRect[2];

            // The fade width is the page width times speed; for example, a page 800 wide with
            // speed 0.25 fades over 200 units.
            maskSmoothMaxLength = (rectRightTop.x - rectLeftBottom.x) * speed;

            Vector3 bgLeftBottom = backgroundRect[0];
            Vector3 bgRightTop = backgroundRect[2];

            float alpha = 1;

            // Corners 0 and 2 are bottom-left and top-right. If the background's right edge is 100
            // left of the page and the fade width is 200, alpha is 1 - 100/200 = 0.5.
            if(bgRightTop.x - offset < rectLeftBottom.x) {
                float distance = rectLeftBottom.x - (bgRightTop.x - offset);
                alpha = 1 - distance / maskSmoothMaxLength;
            } else if(bgLeftBottom.x + offset > rectRightTop.x) {
                float distance = bgLeftBottom.x + offset - rectRightTop.x;
                alpha = 1 - distance / maskSmoothMaxLength;
            }

            SetAlpha(alpha);
        }

        public void SetAlpha(float value) {
            foreach(var item in maskableList) {
                item.color = new Color(item.color.r, item.color.g, item.color.b, value);
            }

            foreach(var outline in outlineList) {
                outline.effectColor = new Color(outline.effectColor.r, outline.effectColor.g, outline.effectColor.b, value);
            }
        }
    }
}
