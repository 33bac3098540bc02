/*
 * Plays a hero drawn as two animators kept in lockstep, with green and yellow auras. Every action,
 * direction change and frame goes to both animators. Attacks pick a clip by ability kind. Poison
 * attacks and the final branch set the end time of the green or yellow aura, and each aura is
 * shown while the level's local time is before its end, checked on idle, walk and attack.
 */
using UnityEngine;

public class SisterHeroView : HeroView2d {

    [SerializeField]
    protected UnitAnimator _secondAnimator2D;
    [SerializeField]
    protected GameObject greenAura1;
    [SerializeField]
    protected GameObject greenAura2;
    [SerializeField]
    protected GameObject yellowAura1;
    [SerializeField]
    protected GameObject yellowAura2;

    /// <summary>
    /// Level time when the green aura stops; float.MinValue keeps it hidden until a poison attack.
    /// </summary>
    private float endGreenAuraAnimation = float.MinValue;
    private float endYellowAuraAnimation = float.MinValue;

    protected override void ShowIdleAnimation(float localTime)
    {
        _animator2D.PlayAction(UnitAnimator.State.idle, true, localTime);
        _secondAnimator2D.PlayAction(UnitAnimator.State.idle, true, localTime);

        // Aura visibility reads levelView.LocalTime, not the localTime argument.
        greenAura1.SetActive(levelView.LocalTime < endGreenAuraAnimation);
        greenAura2.SetActive(levelView.LocalTime < endGreenAuraAnimation);
        yellowAura1.SetActive(levelView.LocalTime < endYellowAuraAnimation);
        yellowAura2.SetActive(levelView.LocalTime < endYellowAuraAnimation);
    }

    protected override void ShowWalkAnimation(float localTime)
    {
        _animator2D.PlayAction(UnitAnimator.State.walk, true, localTime);
        _secondAnimator2D.PlayAction(UnitAnimator.State.walk, true, localTime);

        greenAura1.SetActive(levelView.LocalTime < endGreenAuraAnimation);
        greenAura2.SetActive(levelView.LocalTime < endGreenAuraAnimation);
        yellowAura1.SetActive(levelView.LocalTime < endYellowAuraAnimation);
        yellowAura2.SetActive(levelView.LocalTime < endYellowAuraAnimation);
    }

    protected override void ShowAttackAnimation(GunnerModel.SpellTime attack)
    {
        if (lastAttack >= attack.Time)
            return;

        lastAttack = attack.Time;

        // Branch order decides the clip, so an ability with both HasPoison and HasAoe takes the
        // poison branch.
        var ability = Model.AbilityList[attack.Index];

        if (ability.IsBaseAttack)
        {
            _animator2D.PlayAction(UnitAnimator.State.attack3, false, lastAttack);
            _secondAnimator2D.PlayAction(UnitAnimator.State.attack3, false, lastAttack);
            // Base attacks return here, before aura visibility and lastSpell are updated.
            return;
        }
        else if (ability.HasPoison)
        {
            float attackLen = _animator2D.PlayAction(UnitAnimator.State.attack3, false, lastAttack);
            _secondAnimator2D.PlayAction(UnitAnimator.State.attack3, false, lastAttack);
            // An aura end at or before the attack time is replaced, so an aura still running is
            // not extended.
            if (this.endGreenAuraAnimation <= attack.Time)
                this.endGreenAuraAnimation = attack.Time + attackLen;
        }
        else if (ability.HasAoe)
        {
            _animator2D.PlayAction(UnitAnimator.State.attack4, false, lastAttack);
            _secondAnimator2D.PlayAction(UnitAnimator.State.attack4, false, lastAttack);
        }
        else if (ability.modificatorList[0].tagList.Count == 1)
        {
            // Abilities reaching this check need at least one modifier, and a first modifier with
            // exactly one tag selects this pre-attack and attack pair.
            _animator2D.PlayPreAction(UnitAnimator.State.preAttack2, lastAttack);
            _animator2D.PlayAction(UnitAnimator.State.attack2, false, lastAttack);
            _secondAnimator2D.PlayPreAction(UnitAnimator.State.preAttack2, lastAttack);
            _secondAnimator2D.PlayAction(UnitAnimator.State.attack2, false, lastAttack);
        }
        else
        {
            // Pre-attack and attack lengths are summed. From time 50 with lengths 1 and 2, the
            // yellow aura ends at 53 unless one is still running past 50.
            float attackLen = _animator2D.PlayPreAction(UnitAnimator.State.preAttack, lastAttack);
            attackLen += _animator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);
            _secondAnimator2D.PlayPreAction(UnitAnimator.State.preAttack, lastAttack);
            _secondAnimator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);
            if (this.endYellowAuraAnimation <= attack.Time)
                this.endYellowAuraAnimation = attack.Time + attackLen;
        }

        greenAura1.SetActive(levelView.LocalTime < endGreenAuraAnimation);
        greenAura2.SetActive(levelView.LocalTime < endGreenAuraAnimation);
        yellowAura1.SetActive(levelView.LocalTime < endYellowAuraAnimation);
        yellowAura2.SetActive(levelView.LocalTime < endYellowAuraAnimation);

        // lastSpell only moves forward.
        if (lastSpell < lastAttack)
            lastSpell = lastAttack;
    }

    protected override void SetDirection(float angle, float localTime)
    {
        if (_animator2D == null || !_animator2D.IsReady)
            return;

        if (Mathf.Abs(lastAngle - angle) < AngleStep)
            return;

        lastAngle = angle;
        _animator2D.SetDirection(angle);
        _secondAnimator2D.SetDirection(angle);
        // Clearing lastAttack lets the current attack replay in the new direction.
        lastAttack = float.MinValue;
    }

    /// <summary>
    /// Does not call the base, so only the two animators advance.
    /// </summary>
    protected override void SetFrame(float localTime)
    {
        _animator2D.SetFrame(localTime);
        _secondAnimator2D.SetFrame(localTime);
    }
}
