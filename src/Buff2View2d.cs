/*
 * Adds a bottom animator to a buff effect that loops idle from the buff's start time.
 */
using UnityEngine;

public class Buff2View2d : BuffView2d
{
    [SerializeField]
    protected UnitAnimator bottomAnimator2D;

    protected override void SetFrame( float localTime )
    {
        // Both animators must be ready before either runs, so the two loops start on the same
        // frame.
        if( !animator2D.IsReady )
            return;

        if( !bottomAnimator2D.IsReady )
            return;

        base.SetFrame( localTime );

        bottomAnimator2D.PlayAction( UnitAnimator.State.idle, true, started );
        bottomAnimator2D.SetFrame( localTime );
    }
}
