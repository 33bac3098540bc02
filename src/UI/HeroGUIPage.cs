/*
 * Holds a hero preview image and its animator, and passes the end of its scroll animation to
 * whichever owner loaded it: a HeroGUIManager if set, otherwise a
 * ScreenWithTabAndScrollablePages.Hero.Panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class HeroGUIPage : MonoBehaviour
    {
        [SerializeField] Image preview;
        [SerializeField] Animator animator;

        HeroGUIManager manager;
        ScreenWithTabAndScrollablePages.Hero.Panel panel;

        public Image Preview
        {
            get
            {
                return preview;
            }
        }

        public Animator Animator
        {
            get
            {
                return animator;
            }
        }

        /// <summary>
        /// Does nothing when neither Load overload has run.
        /// </summary>
        public void OnScrollAnimFinish()
        {
            if (manager != null)
                manager.OnScrollAnimFinish();
            else if (panel != null)
                panel.OnScrollAnimFinish();
        }

        public void Load(HeroGUIManager manager)
        {
            this.manager = manager;
        }

        public void Load(ScreenWithTabAndScrollablePages.Hero.Panel panel)
        {
            this.panel = panel;
        }
    }
}
