/*
 * Picks explosions from the ability's effect: slow takes priority over poison, and anything else
 * uses the area prefab even without an area. Attack animations are attack3 for boosts, attack for
 * base attacks and attack2 for the rest.
 */
using UnityEngine;

public class MadOShonHeroView : HeroView2d
{
    [SerializeField]
    protected string poizonPrefabName;
    [SerializeField]
    protected string slowdownPrefabName;

    public override string GetExplode(FireTraceModel fireTrace)
    {
        var ability = fireTrace.Ability;

        // An ability with both slow and poison gets the slowdown explosion.
        if (ability.HasSlow)
        {
            return slowdownPrefabName;
        }
        else if (ability.HasPoison)
        {
            return poizonPrefabName;
        }
        else
        {
            return aoePrefabName;
        }
    }

    protected override void ShowAttackAnimation(GunnerModel.SpellTime attack)
    {
        if (lastAttack >= attack.Time)
        {
            return;
        }
        lastAttack = attack.Time;

        var ability = Model.AbilityList[attack.Index];
        // Boost is checked first, so a boosting base attack plays attack3.
        if (ability.CanBoost)
        {
            _animator2D.PlayPreAction(UnitAnimator.State.preAttack3, lastAttack);
            _animator2D.PlayAction(UnitAnimator.State.attack3, false, lastAttack);
        }
        else if (ability.IsBaseAttack)
        {
            _animator2D.PlayPreAction(UnitAnimator.State.preAttack, lastAttack);
            _animator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);
        }
        else
        {
            _animator2D.PlayPreAction(UnitAnimator.State.preAttack2, lastAttack);
            _animator2D.PlayAction(UnitAnimator.State.attack2, false, lastAttack);
        }

        if (lastSpell < lastAttack)
        {
            lastSpell = lastAttack;
        }
    }
}
