/*
 * Plays UnitAnimator actions on a UI object on its own clock. Play activates the object and resets
 * the timer. Update advances time at ten units per second and sets frames. The animator's finish
 * callback stops, chains or repeats the action.
 */
using UnityEngine;
using System;

namespace Garmerel.Uniswf
{
    public class SimpleUIAnimator : MonoBehaviour
    {
        [SerializeField] private UnitAnimator animator2D;
        private UnitAnimator.State state;
        private float start;
        private float timer;

        /// <summary>
        /// Each state but the last plays without stopping and sets a finish callback that plays the
        /// next index; the last state applies stopOnFinish and onFinish. An empty array plays
        /// nothing.
        /// </summary>
        public void Play(UnitAnimator.State[] stateArray, bool stopOnFinish = true, System.Action onFinish = null, int currentStateIndex = 0)
        {
            if (currentStateIndex < stateArray.Length - 1)
            {
                Play(stateArray[currentStateIndex], false, false);
                // This is assigned after Play, which sets its own callback, so the chaining
                // callback replaces it.
                this.animator2D.onFinish = (actionName) => { Play(stateArray, stopOnFinish, onFinish, currentStateIndex + 1); };
            }
            else if (currentStateIndex == stateArray.Length - 1)
            {
                Play(stateArray[currentStateIndex], false, stopOnFinish, onFinish);
            }
        }
        public void Play(UnitAnimator.State state, bool loop, bool stopOnFinish = true, Action onFinish = null)
        {
            this.state = state;
            this.timer = 0;
            this.enabled = true;
            gameObject.SetActive(true);
            // On finish, the callback stops the object if asked, runs onFinish, and then replays
            // the state when looping, which resets the timer.
            this.animator2D.onFinish = (actionName) => { if (stopOnFinish) Stop(); if (onFinish != null)onFinish(); if (loop) Play(state, true, stopOnFinish, onFinish); };
        }  

		public void Stop ()
		{
			this.enabled = false;
            gameObject.SetActive(false);
        }

		private void Awake ()
		{
			// The object starts inactive until Play is called.
			Stop ();
		}

		private void Update ()
		{
			// At 60 frames per second, the timer gains about 0.17 per frame.
			timer += Time.deltaTime * 10f;
			if (!animator2D.IsReady)
				return;
			// start is taken from the timer on the first ready frame and is not reset by Play.
			if (start <= 0f)
				start = timer;
			animator2D.PlayAction (state, false, start);
			animator2D.SetFrame (timer);
		}
	}
}
