/*
 * Uses the second attack pair for every attack. It has no repeat guard, and it raises lastSpell to
 * lastAttack, which this method doesn't change.
 */
using UnityEngine;

public class StoneDemonEnemyView2d : EnemyView2d
{
    protected override void ShowAttackAnimation( GunnerModel.SpellTime attack )
    {
        Animator2D.PlayPreAction( UnitAnimator.State.preAttack2, attack.Time );
        Animator2D.PlayAction( UnitAnimator.State.attack2, false, attack.Time );

        if( lastSpell < lastAttack )
            lastSpell = lastAttack;
    }
}
