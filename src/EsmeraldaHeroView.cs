/*
 * Chooses attack animations by ability type and also grants resource drops on a timer. After time
 * 0, once the cooldown has passed, it finds the first ability whose first modificator is a Drop.
 * It applies that ability's resources to the level inventory, plays the second attack and
 * refreshes the money view.
 */
using System;
using UnityEngine;

public class EsmeraldaHeroView : HeroView2d
{
    private float nextAbilityDropTime = 0f;

    protected override void ShowAttackAnimation(GunnerModel.SpellTime attack)
    {
        if (lastAttack >= attack.Time)
        {
            return;
        }
        lastAttack = attack.Time;

        var ability = Model.AbilityList[attack.Index];

        if (ability.IsBaseAttack)
        {
            _animator2D.PlayPreAction(UnitAnimator.State.preAttack, lastAttack);
            _animator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);
        }
        else
        {
            // Boost and drop abilities share the second attack; every other non-base ability uses
            // the third.
            if (ability.modificatorList[0].type == ModificatorTypeData.ModificatorType.Boost || ability.IsDrop)
            {
                _animator2D.PlayPreAction(UnitAnimator.State.preAttack2, lastAttack);
                _animator2D.PlayAction(UnitAnimator.State.attack2, false, lastAttack);
            }
            else
            {
                _animator2D.PlayPreAction(UnitAnimator.State.preAttack3, lastAttack);
                _animator2D.PlayAction(UnitAnimator.State.attack3, false, lastAttack);
            }
        }

        if (lastSpell < lastAttack)
        {
            lastSpell = lastAttack;
        }
    }

    protected override void SetFrame(float localTime)
    {
        base.SetFrame(localTime);

        // Nothing is granted at or before time 0.
        if (localTime <= 0)
            return;

        if (nextAbilityDropTime < localTime)
        {
            AbilityData ability = null;
            // The first Drop ability in list order is used. With none, the timer stays unchanged
            // and the scan repeats every frame.
            foreach(var abilityData in Model.AbilityList)
            {
                if (abilityData.modificatorList[0].type == ModificatorTypeData.ModificatorType.Drop)
                {
                    ability = abilityData;
                    break;
                }
            }

            if (ability != null)
            {
                levelView.Model.inventory.ApplyDrops(levelView.LocalTime, ability.modificatorList[0].Drop.ResourceList, 1);
                _animator2D.PlayPreAction(UnitAnimator.State.preAttack2, lastAttack);
                _animator2D.PlayAction(UnitAnimator.State.attack2, false, lastAttack);
                // The cooldown is divided by 10, so a cooldown of 50 schedules the next drop 5
                // time units later.
                nextAbilityDropTime = localTime + ability.modificatorList[0].cooldown / 10f;
                levelView.UpdateMoneyView();
            }
        }
    }
}
