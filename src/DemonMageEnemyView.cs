/*
 * Adds back and front fire layers to the mage body and keeps them in step with it. On each new
 * attack the layers loop the attack state. On idle and walk they loop idle. SetFrame advances the
 * body first and then both layers to the same time. The attack sound depends on the ability's
 * NoFire flag.
 */
using UnityEngine;

public class DemonMageEnemyView : EnemyView2d
{
    [SerializeField]
    private UnitAnimator backFireAnimator2D;

    [SerializeField]
    private UnitAnimator frontFireAnimator2D;

    protected override void ShowAttackAnimation( GunnerModel.SpellTime attack )
    {
        if( lastAttack >= attack.Time )
            return;
        // lastAttack is set before base.ShowAttackAnimation, so the base update of lastSpell sees
        // this attack.
        lastAttack = attack.Time;

        AbilityData ability = Model.AbilityList[attack.Index];

        if( ability.NoFire )
            SoundView.Instance.WizardBoost( attack.Time );
        else
            SoundView.Instance.Fireball( attack.Time );

        base.ShowAttackAnimation( attack );

        // The fire layers loop the attack, unlike the one-shot attack the body plays in the base.
        backFireAnimator2D.PlayAction( UnitAnimator.State.attack, true, lastAttack );
        frontFireAnimator2D.PlayAction( UnitAnimator.State.attack, true, lastAttack );
    }

    protected override void ShowIdleAnimation( float localTime )
    {
        base.ShowIdleAnimation( localTime );

        backFireAnimator2D.PlayAction( UnitAnimator.State.idle, true, localTime );
        frontFireAnimator2D.PlayAction( UnitAnimator.State.idle, true, localTime );
    }

    protected override void ShowWalkAnimation( float localTime )
    {
        base.ShowWalkAnimation( localTime );

        backFireAnimator2D.PlayAction( UnitAnimator.State.idle, true, localTime );
        frontFireAnimator2D.PlayAction( UnitAnimator.State.idle, true, localTime );
    }

    protected override void SetFrame( float localTime )
    {
        base.SetFrame( localTime );

        backFireAnimator2D.SetFrame( localTime );
        frontFireAnimator2D.SetFrame( localTime );
    }
}
