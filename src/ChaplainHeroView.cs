/*
 * Chooses an attack animation pair from ability flags. Firing abilities use the first or second
 * attack depending on whether they are the base attack. Non-firing abilities use the third attack
 * for shields and the fourth for boosts.
 */
using UnityEngine;

public class ChaplainHeroView : HeroView2d
{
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
            if (ability.IsBaseAttack)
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
            if (ability.CanShield)
            {
                _animator2D.PlayPreAction(UnitAnimator.State.preAttack3, lastAttack);
                _animator2D.PlayAction(UnitAnimator.State.attack3, false, lastAttack);
            }

            // The two checks are independent: an ability that can shield and boost requests
            // attack3 and then attack4, and one with neither requests nothing new.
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
}
