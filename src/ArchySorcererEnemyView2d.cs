/*
 * Gives the sorcerer enemy one of two attack looks per ability. Abilities flagged NoFire play the
 * second attack pair. They also create shield or summon effects at the staff transform, but only
 * when the previous staff animation has ended. Other abilities create an attack effect and play
 * the normal attack pair. Both kinds play the same boost sound. SetFrame keeps the staff on the
 * animator's "vfx" point, and Awake must run base.Awake first so body exists when the staff is
 * looked up.
 */
using UnityEngine;

public class ArchySorcererEnemyView2d : EnemyView2d
{
    /// <summary>
    /// End time of the last second-attack animation that spawned staff effects; float.MinValue lets
    /// the first one always pass.
    /// </summary>
    private float endStaffAnimation = float.MinValue;

    private Transform CrystalStaff;

    public override void Awake()
    {
        base.Awake();
        CrystalStaff = body.transform.Find( "CrystalStaff" );
    }

    protected override void ShowAttackAnimation( GunnerModel.SpellTime attack )
    {
        // Drops repeated or older attack times so one attack is shown once.
        if( lastAttack >= attack.Time )
            return;
        lastAttack = attack.Time;

        AbilityData ability = Model.AbilityList[attack.Index];

        if( ability.NoFire )
        {
            Animator2D.PlayPreAction( UnitAnimator.State.preAttack2, lastAttack );
            var time = Animator2D.PlayAction( UnitAnimator.State.attack2, false, lastAttack );

            // Shield and summon effects wait until the attack time reaches the stored end time, so
            // they never stack while the staff animation is still running.
            if ( endStaffAnimation <= attack.Time )
            {
                if( ability.CanShield )
                    levelView.Layers.blow.CreateArchShield( CrystalStaff, attack.Time );
                
                if( ability.CanSpawn )
                    levelView.Layers.blow.CreateArchSummon( CrystalStaff, attack.Time );

                endStaffAnimation = time;
            }
        }
        else
        {
            levelView.Layers.blow.CreateArchAttack( CrystalStaff, attack.Time );

            Animator2D.PlayPreAction( UnitAnimator.State.preAttack, lastAttack );
            Animator2D.PlayAction( UnitAnimator.State.attack, false, lastAttack );
        }

        SoundView.Instance.WizardBoost( attack.Time );
    }

    protected override void SetFrame( float localTime )
    {
        base.SetFrame( localTime );

        var pos = Animator2D.GetPoint( "vfx" );
        // The staff is moved only when the "vfx" point differs from the animator's own position.
        if( pos != Animator2D.transform.position )
            CrystalStaff.position = pos;
    }
}
