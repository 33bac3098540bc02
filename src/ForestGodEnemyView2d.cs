/*
 * Abilities that can boost use the base attack, with its sound. All others play the second attack
 * pair with no sound. Repeated attack times are skipped.
 */
using System;
using UnityEngine;

public class ForestGodEnemyView2d : EnemyView2d
{
    protected override void ShowAttackAnimation( GunnerModel.SpellTime attack )
    {
        if( lastAttack >= attack.Time )
            return;
        lastAttack = attack.Time;

        if( Model.AbilityList[attack.Index].CanBoost )
        {
            // lastAttack is already set, so the base's lastSpell update applies to this attack.
            base.ShowAttackAnimation( attack );
            return;
        }
        
        Animator2D.PlayPreAction( UnitAnimator.State.preAttack2, lastAttack );
        Animator2D.PlayAction( UnitAnimator.State.attack2, false, lastAttack );

        if( lastSpell < lastAttack )
            lastSpell = lastAttack;
    }
}
