/*
 * Loops the buff's idle animation from its start time, advanced to the current time once the
 * animator is ready.
 */
using UnityEngine;

public class BuffView2d : BlowView
{
    [SerializeField]
    protected UnitAnimator animator2D;

    protected override void SetFrame( float localTime )
    {
        if( !animator2D.IsReady )
            return;

        animator2D.PlayAction( UnitAnimator.State.idle, true, started );
        animator2D.SetFrame( localTime );
    }
}
