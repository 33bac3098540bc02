/*
 * Provides one shared tutorial overlay that highlights a single object and blocks input everywhere
 * else. Show builds the overlay once from the TutorialGUI prefab under the given manager and
 * reuses Instance afterwards. Each call highlights the target with a circular mask, or lifts a UI
 * target above the overlay with its own Canvas. It then disables every 2D collider and graphic
 * raycaster except the target's and those in ignoreRaycaster, and pauses a level one frame later.
 * Hide reverses this and unpauses; Stop also destroys the overlay and detaches the manager's
 * scenario. ShowSelect and HideSelect place and toggle a separate selection marker.
 */
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Tutorial
{
    public class Panel : MonoBehaviour
    {
        #region editor

        [SerializeField]
        private GameObject select;
        [SerializeField]
        private GameObject hightlightPoint;
        [SerializeField]
        private RectTransform maskTransform;

        [SerializeField]
        private Button skipBtn;

        /// <summary>
        /// Raycasters that SetUICollidersEnabled leaves untouched; in debug builds
        /// AddAllowedRaycasters appends the HUD raycaster to this list.
        /// </summary>
        [SerializeField]
        private List<GraphicRaycaster> ignoreRaycaster;

        [SerializeField]
        private Button actionBtn;

        #endregion

        public static Panel Instance { get; private set; }

        /// <summary>
        /// Set on every highlight; Hide sets this object's parent back to oldParent.
        /// </summary>
        private GameObject hightlightObj;
        private Transform oldParent;
        private BaseGUIManager manager;

        /// <summary>
        /// Only the Canvas and raycaster components the panel added itself are tracked, so Hide
        /// destroys those and leaves pre-existing ones in place.
        /// </summary>
        private List<Canvas> hightlightCanvasList = new List<Canvas>();
        private List<GraphicRaycaster> hightlightGraphicRaycasterList = new List<GraphicRaycaster>();

        public static Panel Show(BaseGUIManager manager, GameObject obj, bool needCircleHightlight = true, float scale = 1f, bool isOval = false, Action onClick = null)
        {
            // After Stop destroys the overlay, Unity's overloaded null check treats Instance as
            // null, so the next Show builds a fresh one.
            if (Instance == null)
            {
                Instance = Create(manager);
            }
            Instance.gameObject.SetActive(true);
            Instance.HightlightGameObject(obj, needCircleHightlight, scale, isOval);
            // Runs after highlighting; for a UI target without a collider it adds and enables the
            // target's own raycaster, so only that object stays clickable.
            Instance.UnactiveAllCollidersExcept(obj);
            Instance.TryPauseGame();

            // The action button is shown only when a callback is passed and hidden otherwise.
            if (onClick != null)
            {
                Instance.actionBtn.gameObject.SetActive(true);
                Instance.actionBtn.onClick.AddListener(() =>
                {
                    onClick();
                });
            }
            else
            {
                Instance.actionBtn.gameObject.SetActive(false);
            }

            return Instance;
        }

        private static Panel Create(BaseGUIManager manager)
        {
            GameObject tutorialManagerObj = Instantiate(Main.Instance.Prefabs.GetGui("GUI/TutorialGUI"));
            Panel tutorialManager = tutorialManagerObj.GetComponent<Panel>();
            tutorialManager.manager = manager;
            // Passing false keeps the prefab's local layout instead of preserving its world
            // position under the new parent.
            tutorialManagerObj.transform.SetParent(manager.transform, false);
            tutorialManager.HideSelect();
            
            // The skip button exists only on level and bonus scenes. It logs the current
            // scenario's Step and calls its Break.
            if (Main.Instance.IsOnLevelScene || Main.Instance.IsOnBonusScene)
            {
                tutorialManager.skipBtn.gameObject.SetActive(true);
                tutorialManager.skipBtn.onClick.AddListener(() =>
                {
                    Main.Instance.LogManager.ProcessTutorialSkipLog(manager.TutorialScenarios.Step);
                    manager.TutorialScenarios.Break();
                });
            }
            else
            {
                tutorialManager.skipBtn.gameObject.SetActive(false);
            }

            return tutorialManager;
        }

        public void Hide()
        {
            // With no scenario attached, Hide logs an error and leaves the overlay as it is.
            if (manager.TutorialScenarios == null)
            {
                Debug.LogError("Сценарий туториала уже уничтожен или никогда не был создан");
                return;
            }

            if (hightlightObj == null)
            {
                return;
            }

            hightlightObj.transform.SetParent(oldParent);
            // Re-enables only the first GraphicRaycaster found under the manager.
            manager.GetComponentInChildren<GraphicRaycaster>().enabled = true;
            SetCollidersEnabled(true);
            LevelView levelView = FindObjectOfType<LevelView>();
            if (levelView != null)
            {
                levelView.Layers.camera.enabled = true;
            }
            PageScroll pageScroll = FindObjectOfType<PageScroll>();
            if (pageScroll != null)
            {
                // The page scroll is turned back on only when it has more than one page; with a
                // single entry it stays disabled.
                if (pageScroll.itemDic.Count > 1)
                {
                    pageScroll.enabled = true;
                }
            }

            foreach (GraphicRaycaster graphicRaycaster in hightlightGraphicRaycasterList)
            {
                Destroy(graphicRaycaster);
            }
            foreach (Canvas canvas in hightlightCanvasList)
            {
                Destroy(canvas);
            }
            hightlightGraphicRaycasterList.Clear();

            TryUnPauseGame();

            // The overlay is deactivated, not destroyed, so a later Show can reuse it.
            gameObject.SetActive(false);
            HideSelect();
        }

        /// <summary>
        /// Hide returns early when TutorialScenarios is null, so the scenario is detached only
        /// after Hide has run.
        /// </summary>
        public void Stop()
        {
            Hide();
            Destroy(gameObject);
            manager.TutorialScenarios = null;
        }

        private void HightlightGameObject(GameObject obj, bool needCircleHightlight = true, float scale = 1f, bool isOval = false)
        {
            hightlightObj = obj;
            oldParent = obj.transform.parent;
            // The level camera and page scrolling are disabled while an object is highlighted;
            // Hide turns them back on.
            LevelView levelView = FindObjectOfType<LevelView>();
            if (levelView != null)
            {
                levelView.Layers.camera.enabled = false;
            }
            PageScroll pageScroll = FindObjectOfType<PageScroll>();
            if (pageScroll != null)
            {
                pageScroll.enabled = false;
            }
            // A RectTransform marks a UI object. Non-UI targets such as cells always get the
            // circular mask.
            if (IsGameObjectUi(obj))
            {
                if (needCircleHightlight)
                {
                    HightlightPointByCircle(obj.transform.position, scale, isOval);
                }
                else
                {
                    HightlightUIObject(obj);
                }
            }
            else
            {
                HightlightPointByCircle(obj.transform.position, scale, isOval);
            }

            TryPauseGame();
        }

        public void SetCollidersEnabled(bool value)
        {
            AddAllowedRaycasters();
            SetCellsCollidersEnabled(value);
            SetUICollidersEnabled(value);
        }

        public static void SetCellsCollidersEnabled(bool value)
        {
            // Toggles every active Collider2D in the scene, not only cell colliders.
            foreach (Collider2D collider in FindObjectsOfType<Collider2D>())
            {
                collider.enabled = value;
            }
            
        }

        public static void SetUICollidersEnabled(bool value)
        {
            foreach (GraphicRaycaster graphicRaycaster in FindObjectsOfType<GraphicRaycaster>())
            {
                // When no overlay instance exists, no raycaster is changed.
                if ((Instance != null) && !Instance.IgnoreRaycaster(graphicRaycaster))
                {
                    graphicRaycaster.enabled = value;
                }
            }
        }

        private void UnactiveAllCollidersExcept(GameObject obj)
        {
            SetCollidersEnabled(false);
            // The target's first child collider is re-enabled. Without one, the target is treated
            // as a UI button.
            Collider2D collider = obj.GetComponentInChildren<Collider2D>();
            if (collider != null)
            {
                collider.enabled = true;
            }
            else
            {
                EnableUIButton(obj);
            }
        }

        private bool IsGameObjectUi(GameObject obj)
        {
            return obj.GetComponent<RectTransform>() != null;
        }

        private void HightlightPointByCircle(Vector2 point, float scale = 1f, bool isOval = false)
        {
            hightlightPoint.SetActive(true);
            RectTransform pointTransform = hightlightPoint.GetComponent<RectTransform>();
            pointTransform.position = point;
            // The mask is 300 × scale wide and half as tall when oval; scale 1 oval gives 300 ×
            // 150.
            maskTransform.sizeDelta = new Vector3(300f * scale, 300f * scale * (isOval ? 0.5f : 1f), 1f);
            TryPauseGame();
        }

        public void HightlightUIObject(GameObject obj, bool needHightlightPoint = false)
        {
            hightlightPoint.SetActive(needHightlightPoint);
            Canvas canvas = obj.GetComponent<Canvas>();
            if (canvas == null)
            {
                canvas = obj.AddComponent<Canvas>();
                hightlightCanvasList.Add(canvas);
            }
            GraphicRaycaster raycaster = obj.GetComponent<GraphicRaycaster>();
            if (raycaster == null)
            {
                raycaster = obj.AddComponent<GraphicRaycaster>();
                hightlightGraphicRaycasterList.Add(raycaster);
            }

            canvas.overrideSorting = true;
            canvas.sortingLayerName = GetComponent<Canvas>().sortingLayerName;
            // The target's own order is raised by the panel's order plus one, for example 0 + 5 +
            // 1 = 6 when the panel is at 5. This draws it above the overlay; because the value is
            // added, repeated calls keep raising it.
            canvas.sortingOrder += GetComponent<Canvas>().sortingOrder + 1;
            TryPauseGame();
        }

        public void SetUIObjectOnTopOfSwf(GameObject obj)
        {
            
        }

        public void ShowSelect(Vector2 position, float scale = 1f, float zLocalPos = -10000f, bool isOval = false, bool isForUI = true, float yRotation = 0f, float zRotation = 0f)
        {
            if (select == null)
            {
                return;
            }

            RectTransform selectRectTransform = select.GetComponent<RectTransform>();
            selectRectTransform.position = position;
            // Placement uses the world position for x and y, then overrides only the local z with
            // zLocalPos.
            selectRectTransform.localPosition = new Vector3(selectRectTransform.localPosition.x, selectRectTransform.localPosition.y, zLocalPos);
            selectRectTransform.sizeDelta = new Vector3(300f * scale, 300f * scale * (isOval ? 0.5f : 1f), 1f);
            // Rotation is set absolutely; the hero scenario passes yRotation 180.
            selectRectTransform.rotation = Quaternion.Euler(0f, yRotation, zRotation);
            select.SetActive(true);
        }

        public void HideSelect()
        {
            select.SetActive(false);
        }

        public void EnableUIButton(GameObject obj)
        {
            Canvas canvas = obj.GetComponent<Canvas>();
            if (canvas == null)
            {
                canvas = obj.AddComponent<Canvas>();
                hightlightCanvasList.Add(canvas);
            }

            GraphicRaycaster raycaster = obj.GetComponent<GraphicRaycaster>();
            if (raycaster == null)
            {
                raycaster = obj.AddComponent<GraphicRaycaster>();
                hightlightGraphicRaycasterList.Add(raycaster);
            }
            raycaster.enabled = true;
            TryPauseGame();
        }

        private void TryPauseGame()
        {
            // The pause is deferred one frame, so it lands after any unpause made in the same
            // frame, as in the ninth-level start.
            this.InvokeAfterWaitFrame(() =>
            {
                LevelView levelView = FindObjectOfType<LevelView>();
                if (levelView != null)
                {
                    FindObjectOfType<LevelView>().PauseGame();
                }
            });
        }

        private void TryUnPauseGame()
        {
            LevelView levelView = FindObjectOfType<LevelView>();
            if (levelView != null)
            {
                FindObjectOfType<LevelView>().UnPauseGame();
            }
        }

        private void AddAllowedRaycasters()
        {
            // Only debug builds keep the HUDRoot raycaster active while the tutorial blocks input.
            if (Debug.isDebugBuild)
            {
                GameObject hud = GameObject.Find("HUDRoot");
                if (hud != null)
                {
                    GraphicRaycaster hudRaycaster = hud.GetComponent<GraphicRaycaster>();
                    TryAddAllowedRaycaster(hudRaycaster);
                }
            }
        }

        private void TryAddAllowedRaycaster(GraphicRaycaster raycaster)
        {
            if (raycaster == null)
            {
                return;
            }
            if (IgnoreRaycaster(raycaster))
            {
                return;
            }
            ignoreRaycaster.Add(raycaster);
        }

        private bool IgnoreRaycaster(GraphicRaycaster raycaster)
        {
            // This is a linear search through the list.
            return ignoreRaycaster.IndexOf(raycaster) >= 0;
        }
    }
}
