/*
 * Plays a masked shine sweep over a buff item: AnimateBlik enables the mask and image and fires
 * the animation, OnBlikAnimFinish hides them, and enable/disable keep the image hidden and return
 * it to its starting local position.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class BuffItemBlik : MonoBehaviour
    {
        [SerializeField] Image blikImage;
        [SerializeField] Mask mask;
        [SerializeField] Animator blikAnimator;

        Vector2 blikDefaultPosition;

        void OnEnable()
        {
            blikDefaultPosition = blikImage.transform.localPosition;
            mask.enabled = false;
            blikImage.enabled = false;
        }

        void OnDisable()
        {
            blikImage.transform.localPosition = blikDefaultPosition;
        }

        public void AnimateBlik()
        {
            mask.enabled = true;
            blikImage.enabled = true;
            blikAnimator.SetTrigger("Animate");
        }

        public void OnBlikAnimFinish()
        {
            mask.enabled = false;
            blikImage.enabled = false;
        }
    }
}
