/*
 * Base 2D enemy view built on one UnitAnimator. It maps idle, walk and attack to animator states
 * and picks an attack sound from the enemy data id or the ability's range. It sets depth from
 * height, turns only on large angle changes, and spawns death, summon and heal effects once per
 * new event time. Melee detection looks up this enemy's fire trace for the current time and
 * compares its distance to the target with half a cell.
 */
using System;
using UnityEngine;

public class EnemyView2d : EnemyView, IAnimator2D
{
    [SerializeField]
    private UnitAnimator animator2D;
    public UnitAnimator Animator2D
    {
        get
        {
            return animator2D;
        }
    }

    /// <summary>
    /// Event time stamps start at float.MinValue so the first real event always counts.
    /// </summary>
    protected float lastDeath = float.MinValue;
    private float lastHeal = float.MinValue;

    protected float lastSpell = float.MinValue;

    protected override void SetPosition( Vector3 pos )
    {
        Vector3 ret = pos;
        // Depth follows height: y 250 gives z 2.5, so units higher on screen get larger z.
        ret.z = ret.y / 100f;
        transform.position = ret;
    }

    protected override void ShowIdleAnimation( float localTime )
    {
        animator2D.PlayAction( UnitAnimator.State.idle, true, localTime );
    }
    protected override void ShowWalkAnimation( float localTime )
    {
        animator2D.PlayAction( UnitAnimator.State.walk, true, localTime );
    }
    protected override void ShowAttackAnimation( GunnerModel.SpellTime attack )
    {   
        animator2D.PlayPreAction( UnitAnimator.State.preAttack, attack.Time );
        animator2D.PlayAction( UnitAnimator.State.attack, false, attack.Time );  

        // This method doesn't set lastAttack; subclasses set it before calling so lastSpell
        // follows the current attack.
        if( lastSpell < lastAttack )
            lastSpell = lastAttack;

        switch( Model.Data.id )
        {
        case 7: // FIRE SLIME
        case 35: // ASSASIN SLIME
            break;
        case 3: // SUCCUB
            SoundView.Instance.SuccubAttack( attack.Time );
            break;
        case 4: // ARACHMONSTER
        case 34:
            SoundView.Instance.PoisonAttack( attack.Time );
            break;
        default:
            // Range 0 or below counts as melee and gets the melee sound; any positive range gets
            // the missile sound.
            if( Model.AbilityList[attack.Index].Range <= 0 )
                SoundView.Instance.MeleeAttack( attack.Time );
            else
                SoundView.Instance.MessileAttack( attack.Time );
            break;
        }

    }

    protected override void SetDirection( float angle, float localTime )
    {
        if( Animator2D == null || !Animator2D.IsReady ) return;

        // Changes under 10 are ignored: last 30 and new 38 are skipped, while 41 is applied.
        if( Mathf.Abs( lastAngle - angle ) < 10f )
            return;
        // Clearing lastAttack lets the next attack pass the subclasses' time guard at any time.
        lastAttack = float.MinValue; // do stop last attack animation 
        lastAngle = angle;
        Animator2D.SetDirection( angle );
    }

    protected override void SetFrame( float localTime )
    {
        Animator2D.SetFrame( localTime );
    }

    public void ChangeColor( Color transformColor, float start, float finish )
    {
        Animator2D.ChangeColor( transformColor, start, finish );
    }

    protected override void Die( float localTime )
    {
        base.Die( localTime );

        var model = Model;
        if( model == null )
            return;

        var death = model.DeathTime;
        if( lastDeath < death )
        {
            lastDeath = death;

            // Ids 1, 5 and 6 get a dim factor of 1/3; every other id gets 0.5.
            float dimFactor = ( model.Data.id == 1 || model.Data.id == 5 || model.Data.id == 6 ) ? 1f/3f : 0.5f;
            levelView.Layers.blow.CreateEnemyDeath( transform.position, dimFactor );
            levelView.AchieveEnemyDeath( model );
        }

        Hide();
    }

    public override void Born( float time )
    {
        base.Born( time );

        // summon enemy
        if( Model.Id.IndexOf( "_", 3, StringComparison.Ordinal ) > 0 )
            levelView.Layers.blow.CreateEnemySummon( transform.position, time );
    }
    protected override void Heal( float time )
    {
        var model = Model;
        if( model == null )
            return;

        // One heal effect per new heal time; a null model creates none.
        if( lastHeal < time )
        {
            lastHeal = time;

            levelView.Layers.blow.CreateEnemyHeal( transform.position );
        }
    }

    public override Vector3 BodyPos
    {
        get
        {
            return Animator2D.GetPoint( "body" );
        }
    }

    protected bool IsMeleeFight( float localTime )
    {
        var target = GetTarget( localTime );
        if( target == null )
            return false;

        var dir = target.GetPosition( localTime ) - Model.GetPosition( localTime );
        // Half a cell plus 0.001 is compared squared to avoid a square root; a cell width of 1
        // gives 0.501, about 0.251 squared.
        float sensetivity = 0.001f + ControlData.instance.cellSize.width / 2;

        return dir.sqrMagnitude <= ( sensetivity * sensetivity );
    }

    private UnitModel GetTarget( float localTime )
    {
        // Returns the target of the first trace fired by this enemy whose shoot time is within
        // 0.001 of localTime, or null when none matches.
        foreach( var trace in levelView.Model.fireTraceDic.Values )
        {
            if( trace.gunner.Id == Model.Id )
            {
                var hitTime = trace.GetShootTime( localTime );
                if( Mathf.Abs( hitTime - localTime ) < 0.001f )
                    return trace.GetTarget( localTime );
            }
        }
        return null;
    }
}
