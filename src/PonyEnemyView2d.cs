/*
 * Runs the base attack, then checks lastSpell against lastAttack together with a ranged test
 * before creating a phoenix effect at the unit's position. It then raises lastSpell to lastAttack.
 */
using UnityEngine;

public class PonyEnemyView2d : EnemyView2d
{
    protected override void ShowAttackAnimation( GunnerModel.SpellTime attack )
    {
        if( lastAttack >= attack.Time )
            return;
        lastAttack = attack.Time;

        base.ShowAttackAnimation( attack );

        if( lastSpell < lastAttack && !IsMeleeFight( lastAttack ) )
        {
            // The phoenix position is the model position at the attack time, converted to view
            // space.
            Vector3 pos = levelView.FromModel( Model.GetPosition( lastAttack ) );
            levelView.Layers.blow.CreatePhoenix( pos, lastAttack );
        }

        if( lastSpell < lastAttack )
            lastSpell = lastAttack;
    }
}
