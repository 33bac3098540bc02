/*
 * Controls the imp figure placed on the wheel's inner transform, which follows the inner ring's
 * rotation. Parts play an idle loop at start, a looping run or turbo run during a spin, and a
 * one-shot stop animation afterwards. Stop picks the animation by the turbo flag saved in Run,
 * runs the caller's callback when the face part finishes, and then returns every part to idle.
 */
using DG.Tweening;
using Garmerel.Uniswf;
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;

namespace UI
{
    public class FortuneImpController : MonoBehaviour
    {
        /// <summary>
        /// Indexed by AnimPart, so the serialized order must be body, head, face, hand.
        /// </summary>
        [SerializeField]
        List<SimpleUIAnimator> animList;
        enum AnimPart
        {
            body, head, face, hand
        }
        bool isTurbo;
        void Start()
        {
            PlayIndle();
        }

        /// <summary>
        /// Instantiates the "GUI/FortuneImp" prefab under parent with worldPositionStays false and
        /// returns its controller component.
        /// </summary>
        public static FortuneImpController Create(Transform parent)
        {
            var fortuneImp = Instantiate(Main.Instance.Prefabs.GetGui("GUI/FortuneImp"));
            fortuneImp.transform.SetParent(parent, false);
            return fortuneImp.GetComponent<FortuneImpController>();
        }

        public void Run(bool isTurbo)
        {
            this.isTurbo = isTurbo;
            if (isTurbo)
            {
                PlayTurboRun();
            }
            else
            {
                PlayRun();
            }
        }
        public void Stop(Action onFinish = null)
        {
            if (isTurbo)
            {
                PlayTurboStop(onFinish);
            }
            else
            {
                PlayStop(onFinish);
            }
            // Reset so the next Stop without a turbo Run uses the normal stop animation.
            isTurbo = false;
        }
        private void PlayIndle()
        {
            foreach (var item in animList)
            {
                item.Play(UnitAnimator.State.idle, true, true);
            }
        }
        private void PlayRun()
        {
            foreach (var item in animList)
            {
                item.Play(UnitAnimator.State.attack, true, true);
            }
        }
        private void PlayStop(Action onFinish)
        {
            animList[(int)AnimPart.body].Play(UnitAnimator.State.attack3, false, false);
            animList[(int)AnimPart.head].Play(UnitAnimator.State.attack3, false, false);
            animList[(int)AnimPart.hand].Play(UnitAnimator.State.attack3, false, false);
            // Only the face part carries the completion callback, so onFinish runs when the face
            // finishes and before the parts go back to idle.
            animList[(int)AnimPart.face].Play(UnitAnimator.State.attack3, false, false, () =>
            {
                if (onFinish != null)
                {
                    onFinish();
                }
                PlayIndle();
            });
        }
        private void PlayTurboRun()
        {
            isTurbo = true;
            foreach (var item in animList)
            {
                item.Play(UnitAnimator.State.attack2, true, true);
            }
        }
        private void PlayTurboStop(Action onFinish)
        {
            animList[(int)AnimPart.body].Play(UnitAnimator.State.attack4, false, false);
            animList[(int)AnimPart.head].Play(UnitAnimator.State.attack4, false, false);
            animList[(int)AnimPart.hand].Play(UnitAnimator.State.attack4, false, false);
            animList[(int)AnimPart.face].Play(UnitAnimator.State.attack4, false, false, () =>
            {
                if (onFinish != null)
                {
                    onFinish();
                }
                PlayIndle();
            });
        }
    }
}
