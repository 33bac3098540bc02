/*
 * Picks explosion prefabs and attack animations from the ability's area and slow settings, and
 * drives a separate burp effect animator alongside the body. Non-area abilities split three ways:
 * no slow, slow below 90, or slow 90 and above. Area abilities split on range above 100. A slow
 * below 90 also triggers Burp, which places and rotates the burp animator from the fire position
 * toward the body's shell2 point. The burp object is shown and hidden by its own start and finish
 * events, and SetFrame advances it together with the body.
 */
using System;
using UnityEngine;

public class DrunkelHeroView : HeroView2d
{
    [SerializeField] protected string flashPrefabName = "Blow";
    [SerializeField] private UnitAnimator burpAnimator1;

    /// <summary>
    /// Rotation already applied to the burp transform, so Burp rotates only by the difference.
    /// </summary>
    private float oldAngle = 0;
    /// <summary>
    /// Depth offset added to the burp position. It is recomputed from the body's points after a
    /// rotation change and takes effect on the next burp.
    /// </summary>
    private float botShift = 0;

    public void Start()
    {
        burpAnimator1.onFinish += OnFinishBurp;
        burpAnimator1.onStart += OnStartBurp;
    }

    public override string GetExplode(FireTraceModel fireTrace)
    {
        var ability = fireTrace.Ability;

        if (!ability.HasAoe)
        {
            // Example: slow 50 gives the regular explosion, slow 95 gives the flash prefab.
            if (!ability.HasSlow)
            {
                return explodePrefabName;
            }
            else if (ability.SlowPercent < 90)
            {
                return explodePrefabName;
            }
            else
            {
                return flashPrefabName;
            }
        }
        else
        {
            if (ability.Range > 100)
                return explodePrefabName;
            else
                return aoePrefabName;
        }
    }

    public override string GetSecondaryExplode(FireTraceModel fireTrace)
    {
        var ability = fireTrace.Ability;

        // Only area abilities with range above 100 get a secondary explosion; all others get an
        // empty name.
        if (!ability.HasAoe || ability.Range <= 100)
        {
            return string.Empty;
        }
        else
        {
            return aoeSecondaryPrefabName;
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

        if (!ability.HasAoe)
        {
            if (!ability.HasSlow)
            {
                _animator2D.PlayPreAction(UnitAnimator.State.preAttack, lastAttack);
                _animator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);
            }
            else
            {
                if (ability.SlowPercent < 90)
                {
                    _animator2D.PlayPreAction(UnitAnimator.State.preAttack5, lastAttack);
                    _animator2D.PlayAction(UnitAnimator.State.attack5, false, lastAttack);
                    Burp();
                }
                else
                {
                    _animator2D.PlayPreAction(UnitAnimator.State.preAttack3, lastAttack);
                    _animator2D.PlayAction(UnitAnimator.State.attack3, false, lastAttack);
                }
            }
        }
        else
        {
            if (ability.Range > 100)
            {
                _animator2D.PlayPreAction(UnitAnimator.State.preAttack4, lastAttack);
                _animator2D.PlayAction(UnitAnimator.State.attack4, false, lastAttack);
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
        burpAnimator1.SetFrame(localTime);
    }

    private void Burp()
    {
        burpAnimator1.PlayAction(UnitAnimator.State.attack, false, lastAttack);

        // botShift here is the value left by the previous call, since it is recomputed only after
        // positioning.
        Vector3 point1 = FirePos;
        point1.z += botShift;
        burpAnimator1.transform.position = point1;

        Vector3 point2 = _animator2D.GetPoint("shell2");
        Vector3 direction = point2 - point1;
        float angle = Utils2d.CalculateAngleByDirection(direction);
        // Rotate is relative, so only the change since oldAngle is applied; changes of 0.001 or
        // less are skipped.
        if (Mathf.Abs(angle - oldAngle) > 0.001f)
        {
            burpAnimator1.transform.Rotate(Vector3.forward, angle - oldAngle);
            oldAngle = angle;

            var smthLikeCrutch = _animator2D.HasPoint("shell_bottom");
            botShift = smthLikeCrutch ? -0.03f : 0.0001f;
        }

    }

    private void OnStartBurp(string actionName)
    {
        burpAnimator1.gameObject.SetActive(true);
    }

    private void OnFinishBurp(string actionName)
    {
        burpAnimator1.gameObject.SetActive(false);
    }

}
