/*
 * Opens one popup of several kinds at a screen position and closes it later. Most Load overloads
 * defer their work by one frame through InvokeAfterWaitFrame. They set CurrentPanel, activate it
 * (or let the panel activate itself), fill it, and place this object. Buy and ability popups pick
 * the first alternative panel that fits on screen, else the default one. Close waits until
 * CurrentPanel exists and then destroys the whole popup object once the panel's close finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UI
{
    public class PopupManager : MonoBehaviour
    {
        [SerializeField] private Transform centerPoint;
        [SerializeField] private BasePanel defaultPanel;
        /// <summary>
        /// Candidate panels tried in order by FindFitOnScreenPanel before falling back to
        /// defaultPanel.
        /// </summary>
        [SerializeField] private List<BasePanel> canNotFitOnScreenPanelList = new List<BasePanel>();

        /// <summary>
        /// Screen bounds in pixels, captured in Start and used to test whether a panel's projected
        /// corners lie on screen.
        /// </summary>
        private Rect screenRect;


        /// <summary>
        /// Set inside the deferred callbacks, so it stays null until the frame after a deferred
        /// Load.
        /// </summary>
        public BasePanel CurrentPanel { get; private set; }

        void Start()
        {
            screenRect = new Rect(0, 0, Screen.width, Screen.height);
        }

        public void Load(BuffTypeData data, Vector3 centerPosition, LevelGUIManager guiManager, Action callback = null)
        {
            this.InvokeAfterWaitFrame(() =>
            {
                // The chosen panel is not activated here, because LevelBuyPopup.Load activates its
                // own game object. The cast requires the chosen panel to carry a LevelBuyPopup.
                CurrentPanel = FindFitOnScreenPanel(centerPosition).GetComponent<LevelBuyPopup>();
                ((LevelBuyPopup)CurrentPanel).Load(data, this, guiManager, callback);
            });
        }

        public void Load(TowerTypeData data, Vector3 centerPosition)
        {
            this.InvokeAfterWaitFrame(() =>
            {
                // Tower and enemy popups always use defaultPanel and cast it to the matching type,
                // so the prefab's default panel must be of that type.
                CurrentPanel = defaultPanel;
                CurrentPanel.gameObject.SetActive(true);
                ((LevelTowerPopup)CurrentPanel).Load(data);
                transform.position = centerPosition;
            });
        }

        public void Load(EnemyTypeData data, Vector3 centerPosition, BaseGUIManager manager)
        {
            this.InvokeAfterWaitFrame(() =>
            {
                CurrentPanel = defaultPanel;
                CurrentPanel.gameObject.SetActive(true);
                ((StartLevelEnemyPopup)CurrentPanel).Load(data, manager);
                transform.position = centerPosition;
            });
        }

        /// <summary>
        /// This overload runs at once instead of a frame later, so CurrentPanel is set as soon as
        /// it returns; the tower data argument is not read.
        /// </summary>
        public void Load(TowerTypeData data, string timeStr)
        {
            CurrentPanel = defaultPanel;
            CurrentPanel.gameObject.SetActive(true);

            ((CompleteUnlockPopup)CurrentPanel).Load(timeStr);
        }
        
        public void Load(Transform parent, AbilityData data, int sortedOrder = -1, bool fromModificator = false)
        {
            this.InvokeAfterWaitFrame(() =>
            {
                // The popup is moved to the parent's position before the fit test, so the
                // candidates are measured at their final place.
                transform.position = parent.position;
                CurrentPanel = FindFitOnScreenPanel(transform.position);
                CurrentPanel.gameObject.SetActive(true);
                ((AbilityPopup)CurrentPanel).Load(data, fromModificator);
                // A non-negative sortedOrder adds a Canvas that overrides sorting on the "UI"
                // layer, so the popup can draw above other canvases. With the default of -1, the
                // panel keeps its inherited order.
                if (sortedOrder >= 0)
                {
                    Canvas canvas = CurrentPanel.gameObject.AddComponent<Canvas>();
                    canvas.overrideSorting = true;
                    canvas.sortingLayerName = "UI";
                    canvas.sortingOrder = sortedOrder;
                }
            });
        }

        /// <summary>
        /// Moves centerPoint to the position, then returns the first listed panel whose four world
        /// corners, projected through the main camera, all fall inside screenRect. An empty list,
        /// or a list with no fitting panel, yields defaultPanel.
        /// </summary>
        private BasePanel FindFitOnScreenPanel(Vector2 position)
        {
            centerPoint.position = position;
            if (canNotFitOnScreenPanelList.Count <= 0)
            {
                return defaultPanel;
            }

            foreach (var pan in canNotFitOnScreenPanelList)
            {
                var corners = new Vector3[4];
                pan.GetComponent<RectTransform>().GetWorldCorners(corners);
                var allFit = corners.All(corner =>
                    screenRect.Contains(RectTransformUtility.WorldToScreenPoint(Camera.main, corner)));
                if (!allFit)
                {
                    continue;
                }

                return pan;
            }

            return defaultPanel;
        }

        public void Close()
        {
            // Close may be called before a deferred Load has set CurrentPanel, so it retries every
            // frame until a panel exists.
            if (CurrentPanel == null)
            {
                this.InvokeAfterWaitFrame(Close);
                return;
            }

            // The whole popup object is destroyed only after the panel reports its close, so the
            // panel's close can finish first.
            CurrentPanel.OnClose += () => { Destroy(gameObject); };
            CurrentPanel.Close();
        }
    }
}
