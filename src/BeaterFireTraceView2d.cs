/*
 * Draws a beater trace stretched from the gunner to the hit point. Each new shot plays the attack
 * once and moves the view to the gunner's fire position. It scales the body uniformly by the
 * distance to the hit and scales the shell children by the inverse, so they keep their size. Every
 * frame after the animator is ready, the shell group is turned toward the animator's "shell"
 * point, or hidden when that point sits near the animator's origin.
 */
using UnityEngine;

public class BeaterFireTraceView2d : FireTraceView
{
    [SerializeField]
    protected UnitAnimator _animator2D;

    [SerializeField]
    private GameObject _beaterShell;

    private bool _isStarted = false;

    // hack for each attack
    private float _lastFire = 0f;

    private float _lastAngle = 0;

    protected override void SetNoFrame()
    {
        // Body is shown only while the animator isn't ready yet.
        _body.SetActive( !_animator2D.IsReady );
    }

    protected override void SetFrame( float localTime )
    {
        if( !_animator2D.IsReady )
            return;

        if( !_isStarted )
        {
            _animator2D.PlayAction( UnitAnimator.State.idle, true, localTime );
            _isStarted = true;
        }

        _animator2D.SetFrame( localTime );

        RotateBeater();
    }

    protected override void SetPos( float localTime, FireTraceModel model )
    {
        float shootTime = model.GetShootTime( localTime );
        if( _lastFire >= shootTime )
            return;
        _lastFire = shootTime;

        // fire animation
        _animator2D.PlayAction( UnitAnimator.State.attack, false, localTime );

        // position
        GunnerView gunnerView = _levelView.Layers.GetUnitView( model.gunner.Id );
        // Without a gunner view the attack animation has already started, but position and scale
        // keep their old values.
        if( gunnerView == null )
            return;

        transform.localPosition = gunnerView.FirePos;

        // scale
        Vector3 hit = _levelView.FromModel( model.GetHitPos( localTime ) );
        // Example: fire position (0,0,0) and hit (3,4,0) give dist 5, body scale (5,5,1) and shell
        // scale (0.2,0.2,1).
        Vector3 pos = hit - transform.localPosition;
        float dist = pos.magnitude;
        Vector3 scale = new Vector3( dist, dist, 1 );
        _body.transform.localScale = scale;

        // counter scale shells
        Vector3 unitScale = new Vector3( 1.0f / dist, 1.0f / dist, 1 );
        // i holds the child count and pos_ is the child index.
        for( int i = _beaterShell.transform.childCount, pos_ = 0; pos_ < i; pos_++ )
        {
            Transform child = _beaterShell.transform.GetChild( pos_ );
            child.localScale = unitScale;
        }
    }

    private void RotateBeater()
    {
        Vector3 shellPoint = _animator2D.GetPoint( "shell" );
        Vector3 dir = shellPoint - _animator2D.transform.position;
        // Threshold 0.1 on squared length means the point must be about 0.316 units or more from
        // the animator.
        if( dir.sqrMagnitude > 0.1f )
        {
            _beaterShell.SetActive( true );
            float angle = Utils2d.CalculateAngleByDirection( dir );
            if( Mathf.Abs( angle - _lastAngle ) > 0.001f )
            {
                // Rotating about back by lastAngle - angle equals rotating about forward by angle
                // - lastAngle, keeping _lastAngle as the total turn.
                _beaterShell.transform.Rotate( Vector3.back, _lastAngle - angle );
                _lastAngle = angle;
            }
        }
        else
        {
            _beaterShell.SetActive( false );
        }
    }
}
