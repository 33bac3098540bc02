/*
 * Places the next-wave button at the start point of the next wave's first path, clamped 48 units
 * inside the canvas. When clamped, a background and an arrow rotated toward the real point appear.
 * Its progress bar drains over a time captured from the first next-wave update, and the Animator
 * opens the button while the rounded timer is positive and closes it otherwise. A press skips to
 * the wave and pauses again if the build panel is up.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace UI
{
    public class NextWaveBtn : MonoBehaviour
    {
        private const float SCREEN_BOUND_OFFSET = 48;
        [SerializeField] private Button button;
        [SerializeField] private Image background;
        [SerializeField] private RectTransform rotator;
        [SerializeField] private RectTransform unrotated;
        [SerializeField] private RectTransform pointForUnrotated;
        [SerializeField] private LevelView levelView;
        [SerializeField] private Animator animator;
        [SerializeField] private RectTransform canvasRect;
        [SerializeField] private Image progressBar;

        /// <summary>
        /// Target point in the parent's local space; only x and y are set.
        /// </summary>
        private Vector3 firstPathWorldPosition;
        /// <summary>
        /// -1 means no countdown has been captured. OnInfoChange sets it from the first update that
        /// carries a wave and resets it when the timer reaches zero.
        /// </summary>
        private float fullTimer = -1;
        private float startTimer;

        [SerializeField] private LevelGUIManager manager;

        public RectTransform Unrotated
        {
            get { return unrotated; }
        }

        public Button Button
        {
            get { return button; }
        }

        private void Start()
        {
            levelView.OnNextWaveInfoChange += OnInfoChange;
            button.onClick.AddListener(() =>
            {
                levelView.SkipWave();
                // Pauses again while the build panel is active, as the speed buttons in
                // ProgressBarPanel do.
                if (manager.BuildPanel.isActiveAndEnabled)
                {
                    manager.LevelView.PauseGame();
                }
            });
        }

        private void Update()
        {
            var newPos = firstPathWorldPosition;
            // Clamp example: with xMax 500 and a target x of 600, x becomes 452, so the positions
            // differ and the off-screen branch runs.
            if (newPos.x > canvasRect.rect.xMax - SCREEN_BOUND_OFFSET)
                newPos.x = canvasRect.rect.xMax - SCREEN_BOUND_OFFSET;
            if (newPos.x < canvasRect.rect.xMin + SCREEN_BOUND_OFFSET)
                newPos.x = canvasRect.rect.xMin + SCREEN_BOUND_OFFSET;
            if (newPos.y > canvasRect.rect.yMax - SCREEN_BOUND_OFFSET)
                newPos.y = canvasRect.rect.yMax - SCREEN_BOUND_OFFSET;
            if (newPos.y < canvasRect.rect.yMin + SCREEN_BOUND_OFFSET)
                newPos.y = canvasRect.rect.yMin + SCREEN_BOUND_OFFSET;
            // Target on screen: no background, and the label sits under the rotator. Otherwise it
            // moves under pointForUnrotated and stays upright while the rotator points at the
            // target.
            if (firstPathWorldPosition == newPos)
            {
                background.enabled = false;
                unrotated.SetParent(rotator, false);
                unrotated.localPosition = Vector2.zero;
                transform.localPosition = newPos;
            }
            else
            {
                background.enabled = true;
                RotateTo(firstPathWorldPosition, newPos);                
                unrotated.SetParent(pointForUnrotated, false);
                unrotated.localPosition = Vector2.zero;
                transform.localPosition = newPos;
            }
            // Example: startTimer 5 and fullTimer 3 give a span of 30, so at LocalTime 20 the fill
            // is 1 - 15/30 = 0.5. Before the level starts the bar is empty.
            if(Math.Abs(fullTimer) > 0)
            {
                if (levelView.IsLevelStarted)
                {
                    progressBar.fillAmount = 1 - (levelView.LocalTime - startTimer) / (fullTimer * 10f);
                }
                else
                {
                    progressBar.fillAmount = 0;
                }
            }
        }

        private void RotateTo(Vector2 goal, Vector2 position)
        {
            // Atan2 of the target minus the button position gives the direction; a target straight
            // above gives 90 degrees.
            var angle = Mathf.Atan2(goal.y - position.y, goal.x - position.x);
            var degree = Mathf.Rad2Deg * angle;
            rotator.rotation = Quaternion.Euler(0, 0, degree);
            unrotated.rotation = Quaternion.identity;
        }

        private void OnInfoChange(WaveModel nextWave, float nextWaveTimer)
        {
            if (nextWave != null)
            {
                if (fullTimer < 0)
                {
                    startTimer = levelView.LocalTime;
                    fullTimer = nextWaveTimer;
                }
                if (nextWaveTimer > 0)
                {
                    var res = transform.parent.InverseTransformPoint(
                        levelView.FromModel(levelView.Model.data.pathDict[nextWave.pathList[0]].StartPoint));
                    firstPathWorldPosition = new Vector2(res.x, res.y);
                }
            }
            
            // Rounded to one decimal, so 0.04 counts as 0 and closes the button.
            nextWaveTimer = (float)Math.Round(nextWaveTimer, 1);
            if (nextWaveTimer > 0)
            {
                AnimOpen();
            }
            else
            {
                fullTimer = -1;
                AnimClose();
            }
        }

        private void AnimOpen()
        {
            // The Speed sign plays the clip forward or backward, and resetting the opposite
            // trigger keeps a pending one from firing afterward.
            animator.SetTrigger("Open");
            animator.SetFloat("Speed", 1);
            animator.ResetTrigger("Close");
        }

        private void AnimClose()
        {
            animator.SetFloat("Speed", -1);
            animator.ResetTrigger("Open");
            animator.SetTrigger("Close");
        }
    }
}
