/*
 * Adds an aura effect to the balloon enemy when it is born. On the first pass for each new death
 * time, it spawns the balloon death effect and reports the death. It then disables and releases
 * the aura and hides the view.
 */
using UnityEngine;

public class BalloonEnemyView2d : EnemyView2d
{
    private BuffView2d aura2d;

    public override void Born( float time )
    {
        base.Born( time );

        aura2d = levelView.Layers.blow.CreateBalloonAura( this );
    }

    protected override void Die( float localTime )
    {
        base.Die( localTime );

        var model = Model;
        // With no model, nothing is created and the view isn't hidden.
        if( model == null )
            return;

        var death = model.DeathTime;
        if( lastDeath < death )
        {
            lastDeath = death;
            levelView.Layers.blow.CreateBalloonDeath( transform.position );
            levelView.AchieveEnemyDeath( model );

            aura2d.gameObject.SetActive( false );
            aura2d = null;
        }

        Hide();
    }
}
