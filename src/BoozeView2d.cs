/*
 * Adds a flying barrel before the blow starts. Before `started`, the body is parked off screen
 * while the barrel and a trailing ghost copy move along a path. From `started` on, both barrels
 * are hidden, the body returns to its origin and the base class animates the blow.
 */
using UnityEngine;

public class BoozeView2d : Blow2View2d
{
    private readonly Vector3 _outOfScreenPosition = new Vector3(-1000, 0.0f, 0.0f);

    [SerializeField]
    private UnitAnimator barrelAnimator2D;

    [SerializeField]
    private UnitAnimator barrelGhostAnimator2D;

    private const float Velocity = 3f;
    public const float FlyTime = 6f;

    protected override void SetFrame(float localTime)
    {
        // All four animators must be ready, or the whole frame is skipped.
        if (!animator2D.IsReady)
        {
            return;
        }

        if (!backAnimator2D.IsReady)
        {
            return;
        }

        if (!barrelAnimator2D.IsReady)
        {
            return;
        }

        if (!barrelGhostAnimator2D.IsReady)
        {
            return;
        }

        if (localTime >= started)
        {
            barrelGhostAnimator2D.gameObject.SetActive(false);
            barrelAnimator2D.gameObject.SetActive(false);
            body.transform.localPosition = Vector3.zero;
            base.SetFrame(localTime);
        }
        else
        {
            body.transform.localPosition = _outOfScreenPosition;
            barrelAnimator2D.gameObject.SetActive(true);
            barrelAnimator2D.PlayAction(UnitAnimator.State.idle, true, started);
            barrelAnimator2D.SetFrame(localTime);
            barrelGhostAnimator2D.gameObject.SetActive(true);
            barrelGhostAnimator2D.PlayAction(UnitAnimator.State.idle, true, started);
            barrelGhostAnimator2D.SetFrame(localTime);

            SetPosition(localTime, barrelAnimator2D.transform);
            // The ghost is placed where the barrel was 0.2 time units earlier, so it trails behind
            // on the same path.
            SetPosition(localTime - 0.2f, barrelGhostAnimator2D.transform);
        }
    }

    /// <summary>
    /// Works from the time left before `started`: shift = remaining × Velocity is the height above
    /// this view, scale goes from 1 to 2 as shift goes from 0 to 18 (6 units, equal to FlyTime),
    /// and x eases toward 0 quadratically. For example, 2 units before start gives shift 6, scale ≈
    /// 1.33, and x 36/324 ≈ 11% of the way to 0.
    /// </summary>
    private void SetPosition(float localTime, Transform barrel)
    {
        var flyTime = (started - localTime);
        var shift = flyTime * Velocity;
        var position = transform.position;
        position.y = position.y + shift;
        var scale = Mathf.Lerp(1.0f, 2f, shift / 18);
        position.x = Mathf.Lerp(position.x, 0.0f, shift * shift / 324);
        barrel.position = position;
        barrel.localScale = Vector3.one * scale;
    }
}
