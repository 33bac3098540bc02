/*
 * Runs the open and close animations of the start-level bottom panel and shows its drop counts.
 * Opening plays both animators forward at Speed 1, and closing plays them backward at Speed -1;
 * both lock manager interaction. The finish methods unlock it and run the one-shot OnOpen or
 * OnClose callback. Load must supply the manager before any play or finish call.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace UI
{
    public class StartLevelBottomController : MonoBehaviour
    {
        #region Public Data

        /// <summary>
        /// Each callback is run once by its matching finish method and then cleared, so it must be
        /// added again before every open or close.
        /// </summary>
        public Action OnOpen;
        public Action OnClose;

        #endregion

        #region Private Data

        [SerializeField]
        private Animator openAnimator;

        [SerializeField]
        private Animator leftPanelAnimator;

        [SerializeField]
        private HorizontalLayoutGroup grid;

        private BaseGUIManager manager;
        
        [SerializeField]
        private Text hardDrop;
        [SerializeField]
        private Text softDrop;
        [SerializeField]
        private Text fragmentDrop;
        [SerializeField]
        private Text buffDrop;
        
        #endregion

        #region Operation

        public void Load(BaseGUIManager manager)
        {
            this.manager = manager;
        }

        public void OnOpenAnimFinish()
        {
            // A finish event that fires while the animator runs backward belongs to closing, so it
            // is ignored here; OnCloseAnimFinish does the mirror check for forward speed.
            if (openAnimator != null && 0 > openAnimator.GetFloat("Speed"))
                return;
            manager.IteractionLocked = false;
            if (OnOpen != null)
                OnOpen();
            OnOpen = null;
        }

        public void OnCloseAnimFinish()
        {
            if (openAnimator != null && 0 < openAnimator.GetFloat("Speed"))
                return;
            manager.IteractionLocked = false;
            if (OnClose != null)
                OnClose();
            OnClose = null;
        }


        public void PlayOpenAnim()
        {
            // Without an open animator, the open completes at once and OnOpen runs before this
            // method returns.
            if (openAnimator == null)
            {
                OnOpenAnimFinish();
                return;
            }
            // If already in the Open state, nothing is triggered and interaction is not locked
            // again.
            if (openAnimator.GetCurrentAnimatorStateInfo(0).IsName("Open"))
                return;
            leftPanelAnimator.SetFloat("Speed", 1);
            leftPanelAnimator.SetTrigger("Open");
            
            openAnimator.SetFloat("Speed", 1);
            openAnimator.SetTrigger("Open");
            manager.IteractionLocked = true;
        }

        public void PlayCloseAnim()
        {
            if (openAnimator == null)
            {
                OnCloseAnimFinish();
                return;
            }
            if (openAnimator.GetCurrentAnimatorStateInfo(0).IsName("Close"))
                return;
            
            leftPanelAnimator.SetFloat("Speed", -1);
            leftPanelAnimator.SetTrigger("Close");
            
            openAnimator.SetFloat("Speed", -1);
            openAnimator.SetTrigger("Close");
            manager.IteractionLocked = true;
        }

        /// <summary>
        /// Each count's parent object is shown only when the count is above zero; SetDrop(0, 120,
        /// 3, 0) shows just the soft and fragment entries.
        /// </summary>
        public void SetDrop(int hard, int soft, int fragment, int buff)
        {
            softDrop.text = soft.ToString();
            hardDrop.text = hard.ToString();
            fragmentDrop.text = fragment.ToString();
            buffDrop.text = buff.ToString();
            
            // Turning the grid off and back on around the changes makes the HorizontalLayoutGroup
            // lay out only the entries that are now visible.
            grid.gameObject.SetActive(false);
            softDrop.transform.parent.gameObject.SetActive(soft > 0);
            hardDrop.transform.parent.gameObject.SetActive(hard > 0);
            fragmentDrop.transform.parent.gameObject.SetActive(fragment > 0);
            buffDrop.transform.parent.gameObject.SetActive(buff > 0);
            grid.gameObject.SetActive(true);
        }
        #endregion
    }
}
