/*
 * For each new attack, plays the bell tower's pre-attack and attack twice back to back, then rings
 * the bell when the second one ends.
 */
using UnityEngine;

public class BellTowerView2d : TowerView2d {

    protected override void ShowAttackAnimation(GunnerModel.SpellTime attack)
    {
        if (lastAttack >= attack.Time)
            return;

        lastAttack = attack.Time;

        // Each returned value is added as a duration. From time 10 with lengths 1 and 2,
        // lastAttack becomes 13 and then 16, so attacks before 16 are skipped.
        for (int i = 0; i < 2; i++)
        {
            var time = lastAttack;
            time += animator2D.PlayPreAction(UnitAnimator.State.preAttack, lastAttack);
            time += animator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);
            lastAttack = time;
        }

        SoundView.Instance.Bell(lastAttack);
    }
}
