/*
 * Turns the turbo effect on by activating its body and asks it to leave by setting the animator's
 * "Hide" trigger. IsActive stays true until OnHideAnimFinish deactivates the body.
 */
using DG.Tweening;
using System;
using UI;
using UnityEngine;

namespace UI
{
    public class FortuneMetalugaController : MonoBehaviour
    {
        [SerializeField]
        GameObject body;
        [SerializeField]
        Animator animator;
        public bool IsActive{get{ return body.activeInHierarchy; }}

        public void Run()
        {
            body.SetActive(true);
        }
        public void Stop()
        {
            animator.SetTrigger("Hide");
        }
        /// <summary>
        /// Sets the "Action" trigger; nothing else here calls it.
        /// </summary>
        public void OnShowAnimFinish()
        {
            animator.SetTrigger("Action");
        }
        public void OnHideAnimFinish()
        {
            body.SetActive(false);
        }
    }
}
