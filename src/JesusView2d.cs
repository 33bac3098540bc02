/*
 * Adds optional top and bottom layers to a soldier; each walks, turns and advances frames with the
 * main animator, and a missing layer is skipped.
 */
using UnityEngine;

public class JesusView2d : SoldierView2d {

    [SerializeField]
    protected UnitAnimator topAnimator2D;
    [SerializeField]
    protected UnitAnimator bottomAnimator2D;

    protected override void ShowWalkAnimation(float localTime)
    {
        base.ShowWalkAnimation(localTime);
        if (topAnimator2D != null)
            topAnimator2D.PlayAction(UnitAnimator.State.walk, true, localTime);
        if (bottomAnimator2D != null)
            bottomAnimator2D.PlayAction(UnitAnimator.State.walk, true, localTime);
    }

    /// <summary>
    /// Turning is done here instead of in the base so all three layers share one direction, and
    /// changes under AngleStep are ignored.
    /// </summary>
    protected override void SetDirection(float angle, float localTime)
    {
        if (Animator2D == null || !Animator2D.IsReady)
            return;

        if (Mathf.Abs(lastAngle - angle) < AngleStep)
            return;

        lastAngle = angle;

        Animator2D.SetDirection(angle);
        if(topAnimator2D!=null)
            topAnimator2D.SetDirection(angle);
        if(bottomAnimator2D!=null)
            bottomAnimator2D.SetDirection(angle);

        // Clearing lastAttack lets the next attack replay in the new direction.
        lastAttack = float.MinValue;
    }

    protected override void SetFrame(float localTime)
    {
        base.SetFrame(localTime);

        if (topAnimator2D != null)
        {
            topAnimator2D.SetFrame(localTime);
        }

        if (bottomAnimator2D != null)
        {
            bottomAnimator2D.SetFrame(localTime);
        }
    }
}
