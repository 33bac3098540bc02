/*
 * Spins two wheel rings in opposite directions and, when asked to stop, eases them to a fixed
 * pose. The component is disabled at start, so Update runs only after Run. Stop switches Update to
 * easing, in which the inner ring returns to zero rotation and the outer ring turns to 30 degrees
 * times the goal item. The finish callback fires once, after which the component disables itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class FortuneWheelsController : MonoBehaviour
    {
        const float ROTATION_NORMAL_SPEED = 400f;
        const float ROTATION_TURBO_SPEED = 800f;
        /// <summary>
        /// lerpValue grows by STOP_SPEED per second, so the easing ends after roughly 0.77 seconds.
        /// </summary>
        const float STOP_SPEED = 1.3f;

        Action onFinish;
        [SerializeField]
        RectTransform outterTransform;
        [SerializeField]
        RectTransform innerTransform;
        public RectTransform InnerTransform { get { return innerTransform; } }

        float lerpValue;
        bool needStop;

        float rotationSpeed;
        int goalItem;

        void Start()
        {
            enabled = false;
        }

        void Update()
        {
            if (needStop)
            {
                lerpValue += Time.deltaTime * STOP_SPEED;
                // Each frame lerps from the current rotation with a growing t, so the motion slows
                // as it nears the target.
                innerTransform.rotation = Quaternion.Lerp(innerTransform.rotation, Quaternion.Euler(Vector3.zero), lerpValue);
                outterTransform.rotation = Quaternion.Lerp(outterTransform.rotation, Quaternion.Euler(new Vector3(0f, 0f, 30f * goalItem)), lerpValue);
                // Passing 1 ends the easing: the component disables itself and the callback runs
                // once before being cleared.
                if (lerpValue > 1f)
                {
                    enabled = false;
                    needStop = false;
                    if (onFinish != null)
                    {
                        onFinish();
                    }
                    onFinish = null;
                }
            }
            else
            {
                // Inner turns by negative z and outer by positive z at rotationSpeed degrees per
                // second.
                innerTransform.RotateAround(innerTransform.transform.position, Vector3.forward, -rotationSpeed * Time.deltaTime);
                outterTransform.RotateAround(outterTransform.transform.position, Vector3.forward, rotationSpeed * Time.deltaTime);
            }
        }

        public void Run(bool isTurbo, int goalItem)
        {
            rotationSpeed = isTurbo ? ROTATION_TURBO_SPEED : ROTATION_NORMAL_SPEED;
            enabled = true;
            this.goalItem = goalItem;
        }

        public void Stop(Action onFinish)
        {
            // The rings keep spinning until the next Update picks up needStop; lerpValue restarts
            // from 0 for this stop.
            needStop = true;
            lerpValue = 0f;
            this.onFinish = onFinish;
        }
    }
}
