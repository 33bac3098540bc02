/*
 * Picks hero attack animations by ability kind. For non-firing, non-heal abilities it also spawns
 * a summon, tower boost or unit boost effect, at most once per new spell time.
 */
using UnityEngine;

public class BorgiaHeroView : HeroView2d
{
    protected override void ShowAttackAnimation(GunnerModel.SpellTime attack)
    {
        // Each attack time is handled once; earlier or repeated times are ignored.
        if (lastAttack >= attack.Time)
        {
            return;
        }
        lastAttack = attack.Time;
        var ability = Model.AbilityList[attack.Index];

        if (!ability.NoFire)
        {
            _animator2D.PlayPreAction(UnitAnimator.State.preAttack, lastAttack);
            _animator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);
        }
        else
        {
            _animator2D.PlayPreAction(UnitAnimator.State.preAttack2, lastAttack);
            _animator2D.PlayAction(UnitAnimator.State.attack2, false, lastAttack);
            // lastSpell still holds the previous spell time here, so effects are created only for
            // a newer attack; it is updated at the end.
            if (lastSpell < lastAttack)
            {
                if (!ability.CanHeal)
                {
                    if (ability.CanSpawn)
                    {
                        levelView.Layers.blow.CreateHeroSummon(transform, attack.Time);
                    }
                    else
                    {
                        // Tag id 6 on the first modificator selects the tower boost; any other id
                        // boosts units.
                        if (ability.modificatorList[0].tagList[0].id == 6)
                            levelView.Layers.blow.CreateHeroBoostTower(transform, attack.Time);
                        else
                            levelView.Layers.blow.CreateHeroBoostUnit(transform, attack.Time);
                    }
                }
            }
        }
        if (lastSpell < lastAttack)
        {
            lastSpell = lastAttack;
        }
    }
}
