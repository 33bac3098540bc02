/*
 * Base for GUI panels: it plays open and close animations through an optional Animator and raises
 * one-shot OnOpen and OnClose handlers when they finish. While an animation runs, it keeps the
 * BaseGUIManager's IteractionLocked set. Close destroys the panel's GameObject once its close
 * finishes, and without an Animator both animations finish at once.
 */
using System;
using UnityEngine;

namespace UI
{
    public class BasePanel : MonoBehaviour 
    {
        [SerializeField] private bool openOnStart = true;

        public RectTransform RectTransform { get; set; }
        public Action OnOpen;
        public Action OnClose;

        protected Animator openAnimator;
        protected BaseGUIManager manager;

        protected virtual void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
            openAnimator = GetComponent<Animator>();
            // Found by type; every lock update below goes through this manager.
            manager = FindObjectOfType<BaseGUIManager>();
        }

        protected virtual void Start()
        {
            // With openOnStart off, the panel stays unopened until Open is called.
            if (openOnStart)
                Open();
        }

        public void Open()
        {
            PlayOpenAnim();
        }

        public virtual void Close()
        {
            // Appended after any handlers added earlier, so those run first while the object still
            // exists.
            OnClose += () => Destroy(gameObject);
            PlayCloseAnim();
        }

        public virtual void OnOpenAnimFinish()
        {
            // A negative Speed means a close is running, so this open-finish event is ignored.
            if(openAnimator != null && openAnimator.GetFloat("Speed") < 0f)
                return;

            manager.IteractionLocked = false;
            if (OnOpen != null)
                OnOpen();
            OnOpen = null;
        }

        public virtual void OnCloseAnimFinish()
        {
            if(openAnimator != null && openAnimator.GetFloat("Speed") > 0f)
                return;

            manager.IteractionLocked = false;
            if (OnClose != null)
                OnClose();
            OnClose = null;
        }

        public virtual void PlayOpenAnim()
        {
            // No Animator: finishing at once still clears the lock and fires OnOpen.
            if (openAnimator == null)
            {
                OnOpenAnimFinish();
                return;
            }
            
            if(openAnimator.GetCurrentAnimatorStateInfo(0).IsName("Open"))
                return;

            openAnimator.SetFloat("Speed",  1f);
            openAnimator.SetTrigger("Open");
            manager.IteractionLocked = true;
        }

        public virtual void PlayCloseAnim()
        {
            if (openAnimator == null)
            {
                OnCloseAnimFinish();
                return;
            }

            if(openAnimator.GetCurrentAnimatorStateInfo(0).IsName("Close"))
                return;

            openAnimator.SetFloat("Speed",  -1f);
            openAnimator.SetTrigger("Close");
            manager.IteractionLocked = true;
        }
    }
}
