/*
 * Drives frame playback of a MovieClip from a supplied local time rather than the clip's own
 * timeline. ActionData turns the clip's frame labels into named frame ranges. MovieClipController
 * binds to the clip lazily in IsReady. Play queues one-shot actions or sets a looping one, and
 * ChangeColor queues tints. SetFrame, called with the current local time, picks the active action,
 * raises onStart and onFinish, and jumps the clip to the computed frame. Two frames pass per unit
 * of local time, which matches ActionData.Time.
 */
using System;
using System.Collections.Generic;
using Garmerel.Uniswf;
using pumpkin.display;
using UnityEngine;

namespace Garmerel.Uniswf
{
    /// <summary>
    /// A named frame range read from one clip label; firstIndex and lastIndex are both included, as
    /// Length shows.
    /// </summary>
    public class ActionData
    {
        public readonly string name;
        public readonly int firstIndex;
        public readonly int lastIndex;

        private ActionData(string actionName, int first, int last)
        {
            this.name = actionName;
            this.firstIndex = first;
            this.lastIndex = last;
        }

        /// <summary>
        /// An inclusive count: frames 10 to 14 give 5.
        /// </summary>
        public int Length
        {
            get { return lastIndex - firstIndex + 1; }
        }

        /// <summary>
        /// Half a time unit per frame, matching the two frames per unit in GetFrame, so 5 frames
        /// last 2.5.
        /// </summary>
        public float Time
        {
            get { return Length * 0.5f; }
        }

        /// <summary>
        /// Returns an empty map when the clip has no info, and otherwise one entry per label.
        /// </summary>
        public static Dictionary<string, ActionData> LoadFromClip(MovieClip mc)
        {
			if (mc.movieClipInfo == null)
            {
                return new Dictionary<string, ActionData>(0);
			}

			Dictionary<string, int> labels = mc.movieClipInfo.labels;
			Dictionary<string, ActionData> result = new Dictionary<string, ActionData>(labels.Count);
			
			foreach (var keyValue in labels)
			{
				var actionName = keyValue.Key;
				ActionData actionData = LoadFromClip(mc, actionName);
				result.Add(keyValue.Key, actionData);
			
			}
			return result;
		}

		/// <summary>
		/// The range runs from the label's frame to one before the next larger label frame, and the
		/// last label runs to frames.Count. With labels idle=1, run=10 and die=20 in a 30-frame
		/// clip, idle is 1-9, run is 10-19 and die is 20-30.
		/// </summary>
		private static ActionData LoadFromClip(MovieClip mc, string actionName)
		{
			Dictionary<string, int> labels = mc.movieClipInfo.labels;
			
			int first = labels[actionName];
			int last = Int32.MaxValue;
			
			foreach (var keyValue in labels)
			{
				// Keeps the smallest label frame above first. Labels on the same frame are
				// skipped, so they end up sharing one range.
				if (keyValue.Value <= first || keyValue.Value >= last)
				{
					continue;
				}
				
				last = keyValue.Value;
			}

            if (last == Int32.MaxValue)
            {
                // With no later label, the range ends at the frame count itself, not one below it.
                last = mc.movieClipInfo.frames.Count;
            }
            else
            {
                last -= 1;
            }


			ActionData actionData = new ActionData(actionName, first, last);

			return actionData;
		}
    }

    /// <summary>
    /// Binds to the clip of a MovieClipBehaviour, or to its child named _movieClipName, and plays
    /// label ranges against a local time passed in by the caller.
    /// </summary>
    public class MovieClipController : MonoBehaviour
    {
        /// <summary>
        /// Raised by SetFrame with the action name the first time a one-shot action is drawn;
        /// looping actions never raise it.
        /// </summary>
        public Action<string> onStart;
        /// <summary>
        /// Raised with the action name when SetFrame removes a finished one-shot action from the
        /// head of the queue.
        /// </summary>
        public Action<string> onFinish;

        [SerializeField]
        private MovieClipBehaviour _movieClipBehaviour;
        private MeshRenderer _meshRenderer;
        [SerializeField]
        private string _sortingLayerName = "Default";
        [SerializeField]
        private int SortingOrder = 0;
        [SerializeField]
        private string _movieClipName;

        private MovieClip _movieClip;
        private Dictionary<string, ActionData> _actionDic;
        /// <summary>
        /// Drawn whenever no one-shot action is ready. Calling Play with the same name while it is
        /// set does nothing.
        /// </summary>
        private ActionPlay _loopAction;

        /// <summary>
        /// One-shot actions. SetFrame only looks at the head, so the order in this list decides
        /// what plays; SortAction orders it by start time.
        /// </summary>
        private readonly List<ActionPlay> _onePlayAction = new List<ActionPlay>(2);
        /// <summary>
        /// Tint windows, consumed from the head in the same way by CalcColor.
        /// </summary>
        private readonly List<ActionColor> _onePlayColor = new List<ActionColor>(1);

        /// <summary>
        /// The last frame sent to the clip, so that SetFrame can skip gotoAndStop when nothing
        /// changes.
        /// </summary>
        internal int _frameAnimation;

        /// <summary>
        /// Multiplied by 0.1 in GetFrame, which gives two frames per unit of local time.
        /// </summary>
        public const int FRAME_PER_SECOND = 20;

        /// <summary>
        /// Binds lazily. It returns false until the behaviour has a clip. On the first successful
        /// call it picks the target clip, builds the action table, stops on frame 1, applies the
        /// sorting layer and order, and caches the result. Width, Height, SetAlpha, GetPoint,
        /// HasPoint, Play, Stop and SetFrame all call it first, so any of them can trigger binding.
        /// </summary>
        public bool IsReady
        {
            get
            {
                if (_isReady) return true;

                // A missing behaviour is logged on every call and never becomes ready.
                if(!_movieClipBehaviour)
                {
                    Debug.LogErrorFormat("{0}: _movieClipBehaviour == null", transform.parent.name);
                    return false;
                }

                if (_movieClipBehaviour.movieClip == null)
                {
                    return false;
                }
                
                MovieClip childMC = _movieClipBehaviour.movieClip.getChildByName<MovieClip>(_movieClipName);
                // A name that matches no child falls back to the behaviour's root clip.
                _movieClip = childMC ?? _movieClipBehaviour.movieClip;
                Debug.AssertFormat(_movieClip != null, "Can't find MovieClip {0}", _movieClipName);
                Debug.AssertFormat(_movieClip.movieClipInfo != null, "Can't find MovieClip.info {0}/{1}", _movieClipName, transform.parent.parent.name);
                _actionDic = ActionData.LoadFromClip(_movieClip);
                _movieClip.gotoAndStop(1);

                _meshRenderer = _movieClipBehaviour.GetComponent<MeshRenderer>();
                if(_meshRenderer != null)
                {
                    _meshRenderer.sortingLayerName = _sortingLayerName;
                }

                // Runs after _meshRenderer is assigned, because SetOrder returns early without it.
                this.SetOrder(this.SortingOrder);

                _isReady = true;
                return true;
            }
        }

        private bool _isReady = false;

        /// <summary>
        /// Reads the mirror state from the sign of scaleX before binding, and reads false while
        /// unbound. Setting it forces the scale to exactly 1 or -1, dropping any other magnitude,
        /// and writes are ignored while unbound.
        /// </summary>
        public bool FlipX
        {
            get
            {
                if (_movieClip == null)
                {
                    return false;
                }

                return _movieClip.scaleX < 0;
            }
            set
            {
                if (_movieClip == null)
                {
                    return;
                }

                _movieClip.scaleX = value ? -1.0f : 1.0f;
            }
        }

        /// <summary>
        /// The clip width scaled by the draw scale; -1 means the clip is not bound yet.
        /// </summary>
        public float Width
        {
            get
            {
                return IsReady ? _movieClip.width * _movieClipBehaviour.drawScale.x : -1.0f;
            }
        }

        public float Height
        {
            get
            {
                return IsReady ? _movieClip.height * _movieClipBehaviour.drawScale.y : -1.0f;
            }
        }

        /// <summary>
        /// Applies white with the given alpha to all children of the root clip, and only after
        /// binding.
        /// </summary>
        public void SetAlpha(float a)
        {
            if (IsReady)
            {
                _movieClipBehaviour.movieClip.setColorTransformChildren(new Color(1f, 1f, 1f, a));
            }
        }

        /// <summary>
        /// Sets the sorting order and turns off light and reflection probes, shadows and motion
        /// vectors. It does nothing until IsReady has found the renderer.
        /// </summary>
        public void SetOrder(int newOrder)
        {
            if(!_meshRenderer)
            {
                return;
            }

            _meshRenderer.sortingOrder = newOrder;
            _meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            _meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            _meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _meshRenderer.receiveShadows = false;
            _meshRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
        }

        /// <summary>
        /// Returns this object's position when not bound, and the clip object's position when no
        /// child has that instance name.
        /// </summary>
        public Vector3 GetPoint(string instanceName)
        {
            if (!IsReady)
            {
                return transform.position;
            }
            
			DisplayObject child = _movieClip.getChildByName(instanceName);
            if (child == null)
            {
				return _movieClipBehaviour.transform.position;
			}

            // The child's origin in clip space, scaled by the draw scale as Width and Height are,
            // then mapped to world space through the clip object's transform.
            Vector2 pos = child.localToGlobal(Vector2.zero);
            pos = new Vector2(pos.x * _movieClipBehaviour.drawScale.x, pos.y * _movieClipBehaviour.drawScale.y);
            Vector3 worldPos = _movieClipBehaviour.transform.TransformPoint(pos);
			return worldPos;
        }

        public bool HasPoint(string instanceName)
        {
            if (!IsReady)
            {
                return false;
            }
            
			DisplayObject child = _movieClip.getChildByName(instanceName);
			return child != null;
        }

        /// <summary>
        /// Returns the action's duration in time units. It returns 0 when not bound, when the name
        /// is unknown, or when that looping action is already set. A looping call replaces the loop
        /// action. A one-shot call is appended, unless an entry already starts within 0.001 of
        /// localTime; that slot is then replaced when the name differs and kept as it is otherwise.
        /// </summary>
        public virtual float Play(string actionName, bool loop, float localTime)
        {
            if (!IsReady)
            {
                return 0;
            }

            // Asking for the current loop again keeps its original start time, so the animation
            // does not restart.
            if (_loopAction != null && _loopAction.Name == actionName)
            {
                return 0;
            }

            ActionData actionData;
            if (!_actionDic.TryGetValue(actionName, out actionData))
            {
                return 0;
            }

            if (loop)
            {
                _loopAction = new ActionPlay(actionData, localTime, true);
            }
            else
            {
                for (int i = 0; i < _onePlayAction.Count; i++)
                {
                    ActionPlay ap = _onePlayAction[i];
                    // Starts this close together count as the same moment, so two calls at one
                    // time keep a single one-shot entry.
                    if (Mathf.Abs(ap.Start - localTime) < 1e-3f)
                    {
                        if (ap.Name != actionName)
                        {
                            _onePlayAction[i] = new ActionPlay(actionData, localTime, false);
                        }

                        return actionData.Time;
                    }
                }

                // Appended at the end. SetFrame reads only the head, so the play order follows
                // call order unless SortAction is run.
                _onePlayAction.Add(new ActionPlay(actionData, localTime, false));
            }

            return actionData.Time;
        }

        /// <summary>
        /// Queued without checks or sorting; CalcColor reads only the head entry.
        /// </summary>
        public void ChangeColor(Color transformColor, float start, float finish)
        {
            _onePlayColor.Add(new ActionColor(start, finish, transformColor));
        }

        /// <summary>
        /// Returns 0 before IsReady has built the table, just as it does for unknown names.
        /// </summary>
        public float GetLength(string actionName)
        {
            if (_actionDic == null)
            {
                return 0;
            }

            ActionData actionData;
            if (_actionDic.TryGetValue(actionName, out actionData))
            {
                return actionData.Time;
            }

            return 0;
        }

        /// <summary>
        /// Deactivates the game object first, and does nothing if it is already inactive. When
        /// bound, it stops the clip and clears the loop action but leaves queued one-shot actions
        /// and tints in place.
        /// </summary>
        public void Stop()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            gameObject.SetActive(false);

            if (!IsReady)
            {
                return;
            }

            _movieClip.stop();
            _loopAction = null;
        }

        /// <summary>
        /// The per-update driver. It drops finished one-shot actions from the head and raises
        /// onFinish for each. It then draws the head action once its start is reached, or else the
        /// loop action. With neither, it returns without touching the clip or its color.
        /// </summary>
        public virtual void SetFrame(float localTime)
        {
			if (!IsReady)
			{
				return;
			}
            if (_movieClip == null)
            {
                return;
            }

            while (_onePlayAction.Count > 0 && _onePlayAction[0].IsFinished(localTime))
            {
                if (onFinish != null)
                {
                    onFinish(_onePlayAction[0].Name);
                }

                _onePlayAction.RemoveAt(0);
            }

            ActionPlay ap;
            if (_onePlayAction.Count > 0 && _onePlayAction[0].IsReady(localTime))
            {
                ap = _onePlayAction[0];
                // isStarted is set inside GetFrame further down, so onStart fires only on the
                // first frame drawn for this action.
                if (!ap.isStarted)
                {
                    if (onStart != null)
                    {
                        onStart(ap.Name);
                    }
                }
            }
            else
            {
                if (_loopAction != null)
                {
                    ap = _loopAction;
                }
                else
                {
                    return;
                }
            }

            // Tints are evaluated only while some are queued. The call that drops the last one
            // writes white, and later calls leave colorTransform alone.
            if (_onePlayColor.Count > 0)
            {
                CalcColor(localTime);
            }

            int frame = ap.GetFrame(localTime);
            // Skips gotoAndStop when the frame has not changed since the last call.
            if (_frameAnimation == frame)
            {
                return;
            }

            _frameAnimation = frame;

            _movieClip.gotoAndStop(_frameAnimation);
		}

        /// <summary>
        /// Removes finished tints from the head, then applies the head's color, which is white
        /// while localTime is before its start.
        /// </summary>
        private void CalcColor(float localTime)
        {
            while (_onePlayColor.Count > 0 && _onePlayColor[0].IsFinished(localTime))
            {
                _onePlayColor.RemoveAt(0);
            }

			Color color = Color.white;
			if (_onePlayColor.Count > 0)
			{
				color = _onePlayColor[0].GetColor(localTime);
			}
			_movieClip.colorTransform = color;

		}

        public void ClearOnePlay()
        {
            this._onePlayAction.Clear();
        }

        /// <summary>
        /// Clears the loop action and orders one-shot actions by start time. List.Sort is not
        /// stable, so entries with equal starts may swap.
        /// </summary>
        public void SortAction()
        {
            this._loopAction = null;
            this._onePlayAction.Sort((x, y) =>
            {
                if (x.Start < y.Start) return -1;
                if (x.Start > y.Start) return 1;

                return 0;
            });
        }

        /// <summary>
        /// Starts the root clip's own playback with playAll; it does not use the action queues.
        /// </summary>
        public void JustPlay()
        {
            _movieClipBehaviour.movieClip.playAll();
        }

        /// <summary>
        /// One scheduled run of an ActionData from a given local start time, either looping or
        /// one-shot.
        /// </summary>
        private class ActionPlay
        {
            private readonly ActionData _action;
            private readonly float _start;
            private readonly bool _loop;
            /// <summary>
            /// Set by GetFrame once a frame at or after the start has been computed; SetFrame uses
            /// it to raise onStart only once.
            /// </summary>
            public bool isStarted;

            public ActionPlay(ActionData action, float start, bool loop)
            {
                _action = action;
                _start = start;
                _loop = loop;
            }

            public string Name
            {
                get { return _action.name; }
            }

            public float Start
            {
                get { return _start; }
            }

            public float Finish
            {
                get { return _start + _action.Time; }
            }

            /// <summary>
            /// Loops are always ready; one-shots become ready at their start time.
            /// </summary>
            public bool IsReady(float localTime)
            {
                return _loop || localTime >= _start;
            }

            /// <summary>
            /// Loops never finish. A one-shot finishes once localTime passes its start plus the
            /// action's Time.
            /// </summary>
            public bool IsFinished(float localTime)
            {
                return !_loop && localTime > Finish;
            }

            /// <summary>
            /// Maps elapsed time to a frame at two frames per unit, rounded to the nearest frame.
            /// Take frames 10-14 started at time 0: localTime 1.2 gives rf 2 and frame 12. A loop
            /// at 3.0 gives rf 6 mod 5 = 1 and frame 11, while a one-shot at 3.0 clamps to frame
            /// 14.
            /// </summary>
            public int GetFrame(float localTime)
            {
                // A single-frame action shows its first frame whatever the time.
                if (_action.Length <= 1)
                {
                    return _action.firstIndex;
                }

                float time = (localTime - _start) * 0.1f * FRAME_PER_SECOND;
                int rf = Mathf.RoundToInt(time);
                if (_loop)
                {
                    rf %= _action.Length;
                    // The C# % operator keeps the sign of the dividend, so times before the loop
                    // start give a negative remainder, which is lifted into range: rf -1 with
                    // length 5 becomes 4.
                    while (rf < 0)
                    {
                        rf += _action.Length;
                    }
                    isStarted = true;
                }
                else
                {
                    if (rf >= _action.Length)
                    {
                        rf = _action.Length - 1;
                    }

                    // Before the start, rf is held at 0 and isStarted stays false.
                    if (rf < 0)
                    {
                        rf = 0;
                    }
                    else
                    {
                        isStarted = true;
                    }
                }

                return _action.firstIndex + rf;
            }

            public override string ToString()
            {
                return string.Format("{0} [{1},{2}] [{3},{4}]", _action.name, Start, Finish, _action.firstIndex, _action.lastIndex);
            }
        }

        /// <summary>
        /// A fixed tint applied from start to finish, with both ends included.
        /// </summary>
        private class ActionColor
        {
            public readonly float start;
            public readonly float finish;
            public readonly Color colorTransform;

            public ActionColor(float start, float finish, Color color)
            {
                this.start = start;
                this.finish = finish;
                colorTransform = color;
            }

            public Color GetColor(float localTime)
            {
                // Outside the window it returns white.
                if(localTime < start || localTime > finish)
                {
                    return Color.white;
                }

                return colorTransform;
            }

            public bool IsReady(float localTime)
            {
                return start <= localTime;
            }

            public bool IsFinished(float localTime)
            {
                return localTime > finish;
            }
        }
    }
}
