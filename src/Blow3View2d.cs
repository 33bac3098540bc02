/*
 * Adds a third layer on top of the two in Blow2View2d. It plays only the attack state from the
 * start time, with no pre-action.
 */
using UnityEngine;

public class Blow3View2d : Blow2View2d
{
    [SerializeField]
    protected UnitAnimator addAnimator2D;

    protected override void SetFrame( float localTime )
    {
        base.SetFrame( localTime );

        if( addAnimator2D.IsReady )
        {
            addAnimator2D.PlayAction( UnitAnimator.State.attack, false, started );
            addAnimator2D.SetFrame( localTime );
        }
    }
}
