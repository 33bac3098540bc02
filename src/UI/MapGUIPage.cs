/*
 * Holds one map page's background image and animator for MapGUIManager, which sets itself as the
 * page's manager through Load; the page's scroll-animation-finished callback is forwarded to that
 * manager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class MapGUIPage : MonoBehaviour
    {
        [SerializeField]
        private Image background;

        [SerializeField]
        private Animator animator;

        [SerializeField]
        private MapGUIManager manager;

        public Image Background { get { return background; } }

        public Animator Animator { get { return animator; } }

        public void OnScrollAnimFinish()
        {
            this.manager.OnScrollAnimFinish();
        }

        public void Load(MapGUIManager manager)
        {
            this.manager = manager;
        }
    }
}
