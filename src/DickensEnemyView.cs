/*
 * Adds a smoke layer to the enemy. It loops idle when the enemy starts walking, and each frame it
 * is moved to the body's "smoke" point.
 */
using UnityEngine;

public class DickensEnemyView : EnemyView2d
{
    #region [Smoke]
    [SerializeField]
    private UnitAnimator smokeAnimator2D;

    protected override void ShowWalkAnimation( float localTime )
    {
        base.ShowWalkAnimation( localTime );
        smokeAnimator2D.PlayAction( UnitAnimator.State.idle, true, localTime );
    }

    protected override void SetFrame( float localTime )
    {
        // The body frame is set first so GetPoint reads the current frame's point.
        base.SetFrame( localTime );

        var pos = Animator2D.GetPoint( "smoke" );
        smokeAnimator2D.transform.position = pos;

        smokeAnimator2D.SetFrame( localTime );
    }
    #endregion
}
