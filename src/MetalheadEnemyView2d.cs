/*
 * The metalhead uses the base attack when its target is within half a cell at the attack time.
 * Otherwise it plays the second attack pair with the metal sound. Repeated attack times are
 * skipped.
 */
using UnityEngine;

public class MetalheadEnemyView2d : EnemyView2d
{
    protected override void ShowAttackAnimation( GunnerModel.SpellTime attack )
    {
        if( lastAttack >= attack.Time )
            return;
        lastAttack = attack.Time;

        // IsMeleeFight is false when no trace of this enemy has a shoot time matching lastAttack.
        if( IsMeleeFight( lastAttack ) )
            base.ShowAttackAnimation( attack );
        else
        {
            Animator2D.PlayPreAction( UnitAnimator.State.preAttack2, lastAttack );
            Animator2D.PlayAction( UnitAnimator.State.attack2, false, lastAttack );

            if( lastSpell < lastAttack )
                lastSpell = lastAttack;

            SoundView.Instance.MetalAttack( attack.Time );
        }
    }
}
