/*
 * Adds crystal effects to attacks and keeps their anchor transforms on points of the body
 * animation. Non-firing abilities play attack4 with an ally boost, or with an enemy boost crystal
 * and blow once the previous one has ended. Base attacks play attack with an attack crystal at
 * most once per animation length. Others play attack3 for slow and attack2 otherwise.
 */
using System;
using UnityEngine;

public class PimpyHeroView : HeroView2d
{
    [SerializeField]
    private Transform baseAttackEffectTrans;
    [SerializeField]
    private Transform boostEnemyTrans;

    /// <summary>
    /// End times of the current crystal effects; a new crystal is created only once the attack time
    /// reaches them.
    /// </summary>
    private float endAttackEffectAnimation = float.MinValue;
    private float endBoostEnemyAnimation = float.MinValue;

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
            _animator2D.PlayPreAction(UnitAnimator.State.preAttack4, lastAttack);
            var endTime = _animator2D.PlayAction(UnitAnimator.State.attack4, false, lastAttack);

            if (ability.CanBoostAlly)
            {
                levelView.Layers.blow.CreatePimpyBoostAlly(transform.position, attack.Time);
            }
            else if (endBoostEnemyAnimation <= attack.Time)
            {
                levelView.Layers.blow.CreatePimpyBoostEnemyCristall(boostEnemyTrans, attack.Time);
                // PlayAction's return value is added to the attack time. With an attack at 10 and
                // a return of 1.5, no new enemy crystal is made before 11.5.
                endBoostEnemyAnimation = attack.Time + endTime;
                levelView.Layers.blow.CreatePimpyBoostEnemy(transform.position, attack.Time);
            }
        }
        else if (ability.IsBaseAttack)
        {
            _animator2D.PlayPreAction(UnitAnimator.State.preAttack, lastAttack);
            var endTime = _animator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);

            if (endAttackEffectAnimation <= attack.Time)
            {
                levelView.Layers.blow.CreatePimpyAttackCristal(baseAttackEffectTrans, attack.Time);
                endAttackEffectAnimation = attack.Time + endTime;
            }
        }
        else
        {
            if (ability.HasSlow)
            {
                _animator2D.PlayPreAction(UnitAnimator.State.preAttack3, lastAttack);
                _animator2D.PlayAction(UnitAnimator.State.attack3, false, lastAttack);
            }
            else
            {
                _animator2D.PlayPreAction(UnitAnimator.State.preAttack2, lastAttack);
                _animator2D.PlayAction(UnitAnimator.State.attack2, false, lastAttack);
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

        Vector3 vfxAttackPoint = _animator2D.GetPoint("vfx_attack");
        // Anchors move only when the point differs from the animator's own position; otherwise
        // they keep their last place.
        if (vfxAttackPoint != _animator2D.transform.position)
        {
            baseAttackEffectTrans.position = vfxAttackPoint;
        }

        Vector3 vfxAddAttack = _animator2D.GetPoint("vfx_add_attack");
        if (vfxAddAttack != _animator2D.transform.position)
        {
            boostEnemyTrans.position = vfxAddAttack;
        }
    }
}
