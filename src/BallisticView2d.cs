/*
 * Draws a projectile flying on an arc. SetPos records the gunner's fire position once per new
 * shot, places the view along the model's ballistic path from that position, and turns it to face
 * the flight direction. That direction is sampled 0.1 before and after the current time. SetFrame
 * starts a looping idle once the animator is ready and then advances it.
 */
using UnityEngine;

public class BallisticView2d : FireTraceView
{
    [SerializeField]
    protected UnitAnimator Animator2D;

    private float _oldAngle = 0;

    private bool _isStarted = false;

    // information about fly from source to target
    private Vector3 _firePos = Vector3.zero;
    /// <summary>
    /// Shot time whose fire position is stored; float.MinValue makes the first shot always record.
    /// </summary>
    private float _fireTime = float.MinValue;

    protected override void SetFrame( float localTime )
    {
        if( !Animator2D.IsReady )
            return;

        if( !_isStarted )
        {
            Animator2D.PlayAction( UnitAnimator.State.idle, true, localTime );
            _isStarted = true;
        }

        Animator2D.SetFrame( localTime );
    }

    protected override void SetPos( float localTime, FireTraceModel model )
    {
        GunnerView gunnerView = _levelView.Layers.GetUnitView( model.gunner.Id );
        float shootTime = model.GetShootTime( localTime );

        // Fire position is taken only when the shoot time advances, so later gunner movement
        // doesn't bend a flight already in the air; with no gunner view the last stored position,
        // zero at first, is used.
        if( gunnerView != null && _fireTime < shootTime )
        {
            // save fire position
            _fireTime = shootTime;
            _firePos = _levelView.ToModel( gunnerView.FirePos );
        }

        // model
        Vector3 cur = model.GetBallisticPos( localTime, _firePos, 1f );
        transform.localPosition = _levelView.FromModel( cur );

        Vector3 prev = _levelView.FromModel( model.GetBallisticPos( localTime - 0.1f, _firePos, 1f ) );
        Vector3 next = _levelView.FromModel( model.GetBallisticPos( localTime + 0.1f, _firePos, 1f ) );

        // Rotate is relative, so only the change since _oldAngle is applied and _oldAngle tracks
        // the total turn; changes of 0.001 or less are ignored.
        float angle = Utils2d.CalculateAngleByDirection( ( next - prev ) );
        if( Mathf.Abs( angle - _oldAngle ) > 0.001f )
        {
            Animator2D.transform.Rotate( Vector3.forward, angle - _oldAngle );
            _oldAngle = angle;
        }
    }
}
