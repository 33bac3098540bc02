/*
 * Draws a bell trace built from a top animator and a bottom animator. Both start a looping idle
 * together, and only once both are ready. Each new shot plays the attack on both and moves the
 * view to the gunner's fire position when that view exists. It then scales the body uniformly by
 * the distance to the hit point.
 */
using UnityEngine;

public class BellFireTraceView2d : FireTraceView
{
    [SerializeField]
    protected UnitAnimator _topAnimator2D;

    [SerializeField]
    protected UnitAnimator _bottomAnimator2D;

    private bool _isStarted = false;
    /// <summary>
    /// Last handled shot time; shot times at or below 0 never trigger.
    /// </summary>
    private float _lastFire = 0;

    protected override void SetFrame( float localTime )
    {
        if( !_topAnimator2D.IsReady )
            return;

        if( !_bottomAnimator2D.IsReady )
            return;

        if( !_isStarted )
        {
            _topAnimator2D.PlayAction( UnitAnimator.State.idle, true, localTime );
            _bottomAnimator2D.PlayAction( UnitAnimator.State.idle, true, localTime );
            _isStarted = true;
        }

        _topAnimator2D.SetFrame( localTime );
        _bottomAnimator2D.SetFrame( localTime );
    }

    protected override void SetPos( float localTime, FireTraceModel model )
    {
        float shootTime = model.GetShootTime( localTime );
        if( _lastFire >= shootTime )
            return;
        _lastFire = shootTime;

        // fire animation
        _topAnimator2D.PlayAction( UnitAnimator.State.attack, false, localTime );
        _bottomAnimator2D.PlayAction( UnitAnimator.State.attack, false, localTime );

        // position
        GunnerView gunnerView = _levelView.Layers.GetUnitView( model.gunner.Id );
        // If the gunner view is missing, the old position stays and the scale below is measured
        // from it.
        if( gunnerView != null )
            transform.localPosition = gunnerView.FirePos;

        // scale
        Vector3 hit = _levelView.FromModel( model.GetHitPos( localTime ) );
        Vector3 pos = hit - transform.localPosition;
        // Example: a hit 2 units from the fire position gives body scale (2,2,1).
        float dist = pos.magnitude;
        Vector3 scale = new Vector3( dist, dist, 1 );
        _body.transform.localScale = scale;
    }
}
