/*
 * Layers five effect animators on the body animator and keeps them on the same time and direction.
 * Non-firing abilities play the second attack and create a holy blow, plus a spell effect for a
 * new, non-heal attack. Firing abilities play the body attack and one effect set: top and bottom
 * attack for area, the single attack effect below 100 damage, or top and bottom fire at 100 or
 * more. Idle shows the walk action with every effect on idle0.
 */
using System;
using UnityEngine;

public class ErelimHeroView2d : HeroView2d
{
    [SerializeField]
    protected UnitAnimator _attackAnimator2D;

    [SerializeField]
    protected UnitAnimator _topAttackAnimator2D;

    [SerializeField]
    protected UnitAnimator _bottomAttackAnimator2D;

    [SerializeField]
    protected UnitAnimator _topFireAnimator2D;

    [SerializeField]
    protected UnitAnimator _bottomFireAnimator2D;

    public override string GetExplode(FireTraceModel fireTrace)
    {
        // The same 100-damage threshold selects the fire effects in ShowAttackAnimation, so shots
        // that show fire also use the area explosion.
        if (fireTrace.Ability.Damage >= 100)
        {
            return aoePrefabName;
        }

        return base.GetExplode(fireTrace);
    }

    protected override void ShowAttackAnimation(GunnerModel.SpellTime attack)
    {
        if (lastAttack >= attack.Time)
        {
            return;
        }
        lastAttack = attack.Time;

        var ability = Model.AbilityList[attack.Index];

        if (ability.NoFire)
        {
            _animator2D.PlayPreAction(UnitAnimator.State.preAttack2, lastAttack);
            _animator2D.PlayAction(UnitAnimator.State.attack2, false, lastAttack);

            levelView.Layers.blow.CreateHolyBlow(transform.position, attack.Time);
            if (!ability.CanHeal)
            {
                // lastSpell is still the previous spell time here, so the spell effect appears
                // once per new attack time.
                if (lastSpell < lastAttack)
                {
                    levelView.Layers.blow.CreateSpell(transform.position, attack.Time);
                }
            }
        }
        else
        {
            _animator2D.PlayPreAction(UnitAnimator.State.preAttack, lastAttack);
            _animator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);

            if (ability.HasAoe)
            {
                _topAttackAnimator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);
                _bottomAttackAnimator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);
            }
            else
            {
                if (ability.Damage < 100)
                {
                    _attackAnimator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);
                }
                else
                {
                    _topFireAnimator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);
                    _bottomFireAnimator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);
                }
            }
        }

        if (lastSpell < lastAttack)
        {
            lastSpell = lastAttack;
        }
    }

    protected override void ShowIdleAnimation(float localTime)
    {
        _animator2D.PlayAction(UnitAnimator.State.walk, true, localTime);
        _attackAnimator2D.Play("idle0", true, localTime);
        
        _topAttackAnimator2D.Play("idle0", true, localTime);
        _bottomAttackAnimator2D.Play("idle0", true, localTime);

        _topFireAnimator2D.Play("idle0", true, localTime);
        _bottomFireAnimator2D.Play("idle0", true, localTime);
    }

    protected override void SetDirection(float angle, float localTime)
    {
        if (_animator2D == null || !_animator2D.IsReady)
        {
            return;
        }

        // Changes smaller than 10 are ignored; all animators turn together so the effects stay
        // aligned with the body.
        if (Mathf.Abs(lastAngle - angle) < 10f)
        {
            return;
        }
        lastAngle = angle;
        _animator2D.SetDirection(angle);
        _attackAnimator2D.SetDirection(angle);

        _topAttackAnimator2D.SetDirection(angle);
        _bottomAttackAnimator2D.SetDirection(angle);

        _topFireAnimator2D.SetDirection(angle);
        _bottomFireAnimator2D.SetDirection(angle);

        // Clearing lastAttack lets the next ShowAttackAnimation call replay an attack facing the
        // new direction, even for an already seen time.
        lastAttack = float.MinValue;
    }

    /// <summary>
    /// Advances all six animators with the same local time, with no readiness check.
    /// </summary>
    protected override void SetFrame(float localTime)
    {
        _animator2D.SetFrame(localTime);
        _attackAnimator2D.SetFrame(localTime);

        _topAttackAnimator2D.SetFrame(localTime);
        _bottomAttackAnimator2D.SetFrame(localTime);

        _topFireAnimator2D.SetFrame(localTime);
        _bottomFireAnimator2D.SetFrame(localTime);
    }
}
