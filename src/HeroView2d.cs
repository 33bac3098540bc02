/*
 * Base 2D hero view for the hero subclasses. It maps position to depth, plays idle, walk and
 * attack animations on one body animator, and handles level-up, heal and death effects. Attacks
 * are deduplicated through lastAttack, and lastSpell records the latest attack time so subclasses
 * can spawn spell effects once. Direction changes reset lastAttack so the current attack replays
 * facing the new way.
 */
using System;
using UnityEngine;

public class HeroView2d : HeroView
{
    [SerializeField]
    protected UnitAnimator _animator2D;

    [SerializeField] protected string aoePrefabName = "Blow";

    [SerializeField] protected string aoeSecondaryPrefabName = string.Empty;

    /// <summary>
    /// lastBorn and lastHeal hold the latest handled times, so repeated calls for the same time do
    /// nothing.
    /// </summary>
    private float lastBorn = float.MinValue;
    private float lastHeal = float.MinValue;
    protected float lastSpell = float.MinValue;

    public override string GetExplode(FireTraceModel fireTrace)
    {
        if (fireTrace.Ability.HasAoe)
        {
            return aoePrefabName;
        }
        return explodePrefabName;
    }

    public override string GetSecondaryExplode(FireTraceModel fireTrace)
    {
        if (fireTrace.Ability.HasAoe)
        {
            return aoeSecondaryPrefabName;
        }

        return string.Empty;

    }

    protected override void SetPosition(Vector3 pos)
    {
        var v = pos;
        // Depth follows height: z = y / 100, so y 250 gives z 2.5.
        v.z = v.y / 100;
        transform.position = v;
    }

    protected override void ShowIdleAnimation(float localTime)
    {
        _animator2D.PlayAction(UnitAnimator.State.idle, true, localTime);
    }

    protected override void ShowWalkAnimation(float localTime)
    {
        _animator2D.PlayAction(UnitAnimator.State.walk, true, localTime);
    }

    protected override void ShowAttackAnimation(GunnerModel.SpellTime attack)
    {
        if (lastAttack >= attack.Time)
        {
            return;
        }
        lastAttack = attack.Time;

        var ability = Model.AbilityList[attack.Index];

        if (!ability.NoFire)
        {
            if (!ability.HasAoe)
            {
                _animator2D.PlayPreAction(UnitAnimator.State.preAttack, lastAttack);
                _animator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);
            }
            else
            {
                _animator2D.PlayPreAction(UnitAnimator.State.preAttack2, lastAttack);
                _animator2D.PlayAction(UnitAnimator.State.attack2, false, lastAttack);
            }
        }
        else
        {
            // The shield and boost checks are independent; an ability with both requests the
            // fourth attack last.
            if (ability.CanShield)
            {
                _animator2D.PlayPreAction(UnitAnimator.State.preAttack3, lastAttack);
                _animator2D.PlayAction(UnitAnimator.State.attack3, false, lastAttack);
            }

            if (ability.CanBoost)
            {
                _animator2D.PlayPreAction(UnitAnimator.State.preAttack4, lastAttack);
                _animator2D.PlayAction(UnitAnimator.State.attack4, false, lastAttack);
            }
        }

        if (lastSpell < lastAttack)
        {
            lastSpell = lastAttack;
        }
    }

    protected override void SetDirection(float angle, float localTime)
    {
        if (_animator2D == null || !_animator2D.IsReady)
        {
            return;
        }

        // Changes under 10 are ignored; after a real turn, lastAttack is cleared so the next
        // attack replays in the new direction.
        if (Mathf.Abs(lastAngle - angle) < 10f)
        {
            return;
        }
        lastAngle = angle;
        _animator2D.SetDirection(angle);
        lastAttack = float.MinValue;
    }

    protected override void SetFrame(float localTime)
    {
        _animator2D.SetFrame(localTime);
    }

    public override void Born(float localTime)
    {
        if (lastBorn >= localTime)
        {
            return;
        }
        lastBorn = localTime;
        base.Born(localTime);

        // Level-up listeners are notified first, then the level-up effect and the hero level
        // achievement follow.
        if (levelView.Layers.hero.OnLevelUp != null)
            levelView.Layers.hero.OnLevelUp();
        levelView.Layers.blow.CreateHeroLevelUp(transform);
        levelView.AchieveHeroLevel(Model.levelData.level);
    }

    protected override void Heal(float localTime)
    {
        var heroModel = Model;
        if (heroModel == null)
        {
            return;
        }
        if (lastHeal < localTime)
        {
            lastHeal = localTime;
            levelView.Layers.blow.CreateHeroHeal(transform.position);
        }
    }

    protected override void Die(float localTime)
    {
        // A death at or before the last birth is stale and ignored.
        if (lastBorn >= localTime)
        {
            return;
        }

        var heroModel = Model;
        if (heroModel == null)
        {
            return;
        }
        // A respawn more than 30 time units away counts as a real death: the death effect is shown
        // and the hero hidden. Otherwise the hero is reborn at its next birth time; for example, a
        // death at 100 with birth at 120 calls Born(120).
        if (heroModel.LastBirthTime > localTime + 30)
        {
            levelView.Layers.blow.CreateSoldierDeath(transform.position);
            Hide();
        }
        else
        {
            Born(heroModel.LastBirthTime);
        }
    }
}
