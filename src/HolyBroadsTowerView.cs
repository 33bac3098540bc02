/*
 * Plays a tower that turns only during its attack. The main clip steps through directional idle
 * frames toward the attack direction, attacks, and steps back. A second layer plays its own
 * pre-attack, and a smoke layer follows that layer's "smoke" point.
 */
using UnityEngine;

public class HolyBroadsTowerView : TowerView2d {

    [SerializeField]
    private UnitAnimator dedAnimator2D;
    [SerializeField]
    private UnitAnimator SmokeAnimator2D;

    protected override void ShowIdleAnimation(float localTime)
    {
        // No idle is set while the latest attack time has not passed, and idle always uses the
        // "idle0" clip.
        if(lastAttack >= localTime)
            return;

        var idle = "idle0";
        animator2D.Play(idle, true, localTime);
        dedAnimator2D.Play(idle, true, localTime);
        SmokeAnimator2D.PlayAction(UnitAnimator.State.idle, true, localTime);
    }

    protected override void ShowAttackAnimation(GunnerModel.SpellTime attack)
    {
        if (lastAttack >= attack.Time)
            return;

        lastAttack = attack.Time;

        // The direction comes from the model's angle history at the attack time before the rotate
        // sequence is built. The second layer's pre-attack starts at the returned time, which is
        // set earlier by that layer's idle length.
        var towerModel = CellView.model[lastAttack];
        animator2D.SetDirection(towerModel.AngleHistory[lastAttack]);

        var zeroWait = dedAnimator2D.GetLength("idle0");
        var attackLen = animator2D.PlayRotateAndBack(lastAttack, zeroWait);
        dedAnimator2D.PlayAction(UnitAnimator.State.preAttack, false, attackLen);

        SoundView.Instance.BoomTower(lastAttack);
    }

    protected override void SetFrame(float localTime)
    {
        base.SetFrame(localTime);
        dedAnimator2D.SetFrame(localTime);

        // A smoke point equal to the second layer's own position hides the smoke layer.
        var pos = dedAnimator2D.GetPoint("smoke");
        if (pos == dedAnimator2D.transform.position)
        {
            SmokeAnimator2D.gameObject.SetActive(false);
        }
        else
        {
            SmokeAnimator2D.gameObject.SetActive(true);
            SmokeAnimator2D.transform.position = pos;
            SmokeAnimator2D.SetFrame(localTime);
        }
    }

    /// <summary>
    /// Left empty so turning happens only inside the attack sequence.
    /// </summary>
    protected override void SetDirection(float angle, float localTime)
    {
    }
}
