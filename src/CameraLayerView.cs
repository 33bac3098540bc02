using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Level camera. While enabled the player drags it up and down over the map; a forced move glides
/// it to a height even while dragging is off, and reports when it gets there.
/// </summary>
public class CameraLayerView : MonoBehaviour
{
    [SerializeField] private Camera levelCamera;
    /// <summary>
    /// World units per second of a forced move.
    /// </summary>
    [SerializeField] private float forceMoveSpeed = 10f;

    /// <summary>
    /// Runs once, when a forced move arrives; a broken move drops it.
    /// </summary>
    public Action onForceMovePositionFinish;

    /// <summary>
    /// When true, a touch stops a forced move and hands the camera back to the player.
    /// </summary>
    public bool CanBreakForceMove
    {
        get { return canBreakForceMove; }
        set { canBreakForceMove = value; }
    }

    public Camera Camera { get { return levelCamera; } }

    private bool canBreakForceMove = true;
    private float minY;
    private float maxY;
    private float forceMoveTargetY;
    private IEnumerator forceMoveCrtn;
    private bool isDragging;
    private Vector3 lastTouchPosition;

    /// <summary>
    /// Sets the camera's limits from the map size and centres it on the map, which is where
    /// LevelView renders the field texture from.
    /// </summary>
    public void Load()
    {
        var origin = GetComponentInParent<LevelView>().transform.position;
        // The map spans mapSize pixels from the level's origin, at 100 pixels a unit.
        float width = ControlData.instance.mapSize.width / 100f;
        float height = ControlData.instance.mapSize.height / 100f;
        float halfView = levelCamera.orthographicSize;

        // A map lower than the view keeps the camera at its middle.
        minY = origin.y + Mathf.Min(halfView, height / 2f);
        maxY = origin.y + Mathf.Max(height - halfView, height / 2f);

        var position = levelCamera.transform.position;
        levelCamera.transform.position = new Vector3(origin.x + width / 2f, origin.y + height / 2f, position.z);
    }

    /// <summary>
    /// Moves the map on screen by delta (the camera goes the other way), counted from the end of a
    /// forced move still running.
    /// </summary>
    public void ForceMove(Vector3 delta)
    {
        float fromY = forceMoveCrtn != null ? forceMoveTargetY : levelCamera.transform.position.y;
        SetForceMovePositionY(fromY - delta.y);
    }

    /// <summary>
    /// Glides the camera to the height, kept within the map.
    /// </summary>
    public void SetForceMovePositionY(float y)
    {
        forceMoveTargetY = Mathf.Min(Mathf.Max(y, minY), maxY);
        if (forceMoveCrtn != null)
            return;

        forceMoveCrtn = ForceMoveCrtn();
        StartCoroutine(forceMoveCrtn);
    }

    private void Update()
    {
        if (InputHelper.TouchDown())
        {
            isDragging = true;
            lastTouchPosition = InputHelper.TouchPosition();
            if (forceMoveCrtn != null && CanBreakForceMove)
                BreakForceMove();
            return;
        }

        if (InputHelper.TouchUp())
        {
            isDragging = false;
            return;
        }

        if (!isDragging || forceMoveCrtn != null || !InputHelper.TouchMove())
            return;

        var touch = InputHelper.TouchPosition();
        // The view is 2 * orthographicSize units high, so one pixel is that over the screen
        // height; the camera moves against the finger.
        float delta = (touch.y - lastTouchPosition.y) * 2f * levelCamera.orthographicSize / Screen.height;
        lastTouchPosition = touch;
        SetY(levelCamera.transform.position.y - delta);
    }

    private void OnDisable()
    {
        isDragging = false;
    }

    private IEnumerator ForceMoveCrtn()
    {
        // The first step waits a frame, so the caller can subscribe to the finish after starting
        // the move.
        yield return null;
        while (true)
        {
            float y = levelCamera.transform.position.y;
            float step = forceMoveSpeed * Time.deltaTime;
            if (Mathf.Abs(forceMoveTargetY - y) <= step)
                break;

            SetY(y < forceMoveTargetY ? y + step : y - step);
            yield return null;
        }

        SetY(forceMoveTargetY);
        forceMoveCrtn = null;
        var callback = onForceMovePositionFinish;
        onForceMovePositionFinish = null;
        if (callback != null)
            callback();
    }

    private void BreakForceMove()
    {
        StopCoroutine(forceMoveCrtn);
        forceMoveCrtn = null;
        onForceMovePositionFinish = null;
    }

    private void SetY(float y)
    {
        var position = levelCamera.transform.position;
        levelCamera.transform.position = new Vector3(position.x, Mathf.Min(Mathf.Max(y, minY), maxY), position.z);
    }
}
