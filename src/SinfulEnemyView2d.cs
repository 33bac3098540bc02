/*
 * Adds a smoke layer that loops idle when the enemy starts walking and follows the body's "ani1"
 * point each frame. Its Die doesn't call the base, so only the sinful death effect is created.
 * That happens once per new death time, and the view is then hidden.
 */
using UnityEngine;

public class SinfulEnemyView2d : EnemyView2d
{
    [SerializeField]
    private UnitAnimator smokeAnimator2D;

    protected override void ShowWalkAnimation( float localTime )
    {
        base.ShowWalkAnimation( localTime );
        smokeAnimator2D.PlayAction( UnitAnimator.State.idle, true, localTime );
    }

    protected override void Die( float localTime )
    {
        var model = Model;
        // With no model, the view isn't hidden.
        if( model == null )
            return;

        var death = model.DeathTime;
        if( lastDeath < death )
        {
            lastDeath = death;

            levelView.Layers.blow.CreateSinfulDeath( transform.position );
            levelView.AchieveEnemyDeath( model );
        }

        Hide();
    }

    protected override void SetFrame( float localTime )
    {
        // The body frame is set first so "ani1" is read from the current frame.
        base.SetFrame( localTime );

        var pos = Animator2D.GetPoint( "ani1" );
        smokeAnimator2D.transform.position = pos;
        smokeAnimator2D.SetFrame( localTime );
    }
}
