/*
 * Holds a page's Animator and forwards the end of its scroll animation to the manager set by Load,
 * so Load must run before that animation ends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class AchieveGUIPage : MonoBehaviour
    {
        [SerializeField] private Animator animator;
        [SerializeField] private AchieveGUIManager manager;

        public Animator Animator
        {
            get
            {
                return animator;
            }
        }

        public void OnScrollAnimFinish()
        {
            this.manager.OnScrollAnimFinish();
        }

        public void Load(AchieveGUIManager manager)
        {
            this.manager = manager;
        }
    }
}
