/*
 * Base view for 2D towers. It plays idle and attack clips on one UnitAnimator and turns it only by
 * steps of at least AngleStep unless rotation is frozen. It also sets frames from model time and
 * takes the fire position from the clip's "shell" point.
 */
using UnityEngine;
/// <summary>
/// Класс отображения анимации для башен.
/// </summary>
public class TowerView2d : TowerView {

    [SerializeField]
    protected UnitAnimator animator2D;

    [SerializeField]
    private bool freezeRotation;

    protected override void ShowIdleAnimation(float localTime)
    {
        animator2D.PlayAction(UnitAnimator.State.idle, true, localTime);
    }

    protected override void ShowAttackAnimation(GunnerModel.SpellTime attack)
    {
        // A tower attack is shown once per attack time.
        if (lastAttack >= attack.Time)
            return;

        lastAttack = attack.Time;

        // The pre-attack starts early so it ends at the attack time.
        animator2D.PlayPreAction(UnitAnimator.State.preAttack, lastAttack);
        animator2D.PlayAction(UnitAnimator.State.attack, false, lastAttack);

        //sound
        if (explodePrefabName.Contains("Melody"))
            SoundView.Instance.Organ(lastAttack);
        else if (explodePrefabName.Contains("Explosive"))
            SoundView.Instance.Catapult(lastAttack);
        else
            SoundView.Instance.Ballista(lastAttack);
    }

    protected override void SetDirection(float angle, float localTime)
    {
        // A frozen tower never changes direction or resets its attack.
        if (freezeRotation)
            return;

        if (Mathf.Abs(lastAngle - angle) < AngleStep)
            return;

        lastAngle = angle;
        animator2D.SetDirection(angle);
        animator2D.ClearOnePlay();
        // Clearing lastAttack lets the current attack replay in the new direction.
        lastAttack = float.MinValue;
    }

    protected override void SetFrame(float localTime)
    {
        animator2D.SetFrame(localTime);
    }

    public override Vector3 FirePos
    {
        get { return animator2D.GetPoint("shell"); }
    }

}
