/*
 * Moves a 2D projectile between its shooter's fire point and its target's body, and rotates its
 * animator toward the direction of travel.
 */
using UnityEngine;

public class FireTraceView2d : FireTraceView
{
    [SerializeField]
    protected UnitAnimator animator2D;

    private GunnerView target;
    private Vector3 _firePos = Vector3.zero;
    private Vector3 _firePosView = Vector3.zero;
    private float _oldAngle;

    private bool _isStarted;

    protected override void SetFrame(float localTime)
    {
        if (!animator2D.IsReady)
        {
            return;
        }

        // The idle loop starts on the first ready frame, at that frame's time.
        if (!_isStarted)
        {
            animator2D.PlayAction(UnitAnimator.State.idle, true, localTime);
            _isStarted = true;
        }
        animator2D.SetFrame(localTime);
    }

    protected override void SetPos(float localTime, FireTraceModel model)
    {
        var gunnerView = _levelView.Layers.GetUnitView(model.gunner.Id);
        if (gunnerView != null)
        {
            _firePosView = gunnerView.FirePos;
            _firePos = _levelView.ToModel(gunnerView.FirePos);
        }
        target = _levelView.Layers.GetUnitView(model.GetTarget(localTime).Id);

        if (target == null)
        {
            return;
        }

        // The position is interpolated in model space and converted back to view space. The angle
        // is measured from the view-space fire point.
        transform.localPosition = _levelView.FromModel(model.GetLinePos(localTime, _firePos, _levelView.ToModel(target.BodyPos)));
        var angle = Utils2d.CalculateAngleByDirection(transform.localPosition - _firePosView);
        if (Mathf.Abs(angle - _oldAngle) > 0.001f)
        {
            animator2D.transform.Rotate(Vector3.forward, angle - _oldAngle);
            _oldAngle = angle;
        }
    }
}
