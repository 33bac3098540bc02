/*
 * Shows a loading overlay. Show points the canvas at the main camera, turns on the background and
 * adds a looping loader animation under this object. Hide destroys that loader, if one exists, and
 * turns the background off.
 */
using Garmerel.Uniswf;
using UnityEngine;

namespace UI {
    public class FadingScene : MonoBehaviour {
        [SerializeField]
        private Canvas canvas = null;
        private SimpleUIAnimator loaderAnim = null;
        [SerializeField]
        private GameObject loaderBg = null;

        public void Show(bool forLevel) {
            canvas.worldCamera = Camera.main;

            loaderBg.SetActive(true);
            var loader = Instantiate(Main.Instance.Prefabs.GetGui("GUI/Loader"));
            loaderAnim = loader.GetComponent<SimpleUIAnimator>();
            loader.transform.SetParent(transform, false);

            loaderAnim.Play(UnitAnimator.State.idle, true, true, null);
        }

        public void Hide() {
            if(loaderAnim != null) {
                Destroy(loaderAnim.gameObject);
            }

            loaderBg.SetActive(false);
        }
    }
}
