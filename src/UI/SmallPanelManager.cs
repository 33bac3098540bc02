/*
 * Chooses which SmallPanel to show for a screen position, loads it and records it as CurrentPanel.
 * Candidates in canNotFitOnScreenPanelList are tried in list order. The first candidate whose four
 * corners all project inside the screen rectangle, once centerPoint has been moved to the target,
 * is used; otherwise defaultPanel is used. Buff loads run through a coroutine that waits for the
 * end of the frame, so CurrentPanel is only set after that wait. Close destroys the whole manager
 * object once the current panel finishes closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UI
{
    public class SmallPanelManager : MonoBehaviour
    {
        [SerializeField] private Transform centerPoint;
        [SerializeField] private SmallPanel defaultPanel;
        [SerializeField] private List<SmallPanel> canNotFitOnScreenPanelList = new List<SmallPanel>();
        /// <summary>
        /// Set once in Start. Before Start runs it is an all-zero Rect that contains no point, so
        /// every candidate fails and defaultPanel is chosen.
        /// </summary>
        private Rect screenRect;
        
        public SmallPanel CurrentPanel { get; private set; }
        
        private void Start()
        {
            screenRect = new Rect(0, 0, Screen.width, Screen.height);
        }

        public void Load(BuffTypeData data, Vector3 centerPosition, MapGUIManager guiManager, Action callback = null)
        {
            StartCoroutine(LoadCrtn(data, centerPosition, guiManager, callback));
        }

        public void Load(BuffTypeData data, Vector3 centerPosition, LevelGUIManager guiManager, Action callback = null)
        {
            StartCoroutine(LoadCrtn(data, centerPosition, guiManager, callback));
        }

        private IEnumerator LoadCrtn(BuffTypeData data, Vector3 centerPosition, MapGUIManager guiManager, Action callback = null)
        {
            // The panel is chosen and loaded only after this frame ends, so CurrentPanel is still
            // the previous value right after Load returns.
            yield return new WaitForEndOfFrame();
            CurrentPanel = FindFitOnScreenPanel(centerPosition).GetComponent<SmallPanel>();
            CurrentPanel.Load(data, this, guiManager, callback);
        }
        
        private IEnumerator LoadCrtn(BuffTypeData data, Vector3 centerPosition, LevelGUIManager guiManager, Action callback = null)
        {
            yield return new WaitForEndOfFrame();
            CurrentPanel = FindFitOnScreenPanel(centerPosition).GetComponent<SmallPanel>();
            CurrentPanel.Load(data, this, guiManager, callback);
        }

        /// <summary>
        /// Always uses defaultPanel without fitting it to a position, and sets only the time text.
        /// </summary>
        public void Load(TowerTypeData data, string timeStr)
        {
            CurrentPanel = defaultPanel;
            CurrentPanel.gameObject.SetActive(true);
            CurrentPanel.Load(timeStr);
        }

        public void Load(Transform parent, AbilityData data, int sortedOrder = -1)
        {
            // The manager itself is moved to the parent's position before the fit check.
            transform.position = parent.position;

            CurrentPanel = FindFitOnScreenPanel(parent.transform.position).GetComponent<SmallPanel>();
            CurrentPanel.gameObject.SetActive(true);
            CurrentPanel.Load(data);

            // The default of -1, or any negative value, leaves sorting untouched; zero or above
            // adds a Canvas that overrides sorting on the "UI" layer.
            if (sortedOrder >= 0)
            {
                var canvas = CurrentPanel.gameObject.AddComponent<Canvas>();
                
                canvas.overrideSorting = true;
                canvas.sortingLayerName = "UI";
                canvas.sortingOrder = sortedOrder;
            }
        }

        private SmallPanel FindFitOnScreenPanel(Vector2 position)
        {
            // Corners are read after this move, so candidates that follow centerPoint are tested
            // at the target position.
            centerPoint.position = position;
            
            if (canNotFitOnScreenPanelList.Count <= 0)
            {
                return defaultPanel;
            }
            
            foreach (var smallPanel in canNotFitOnScreenPanelList)
            {
                var corners = new Vector3[4];
                // Corners are taken in world space and projected to screen points through
                // Camera.main, which must exist.
                smallPanel.GetComponent<RectTransform>().GetWorldCorners(corners);

                // A single corner outside screenRect rejects the candidate; for example, a panel
                // hanging 10 pixels past the right edge is skipped.
                var allCornersIsInScreenRect = corners.All(corner => screenRect.Contains(RectTransformUtility.WorldToScreenPoint(Camera.main, corner)));

                if (!allCornersIsInScreenRect)
                {
                    continue;
                }

                return smallPanel;
            }
            
            return defaultPanel;
        }

        public void Close()
        {
            // The destroy handler is attached before Close so it runs when the close completes; if
            // Load has never run, CurrentPanel is null and this throws.
            CurrentPanel.OnClose += () =>
            {
                Destroy(gameObject);
            };

            CurrentPanel.Close();
        }
	}
}
