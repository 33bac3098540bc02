/*
 * Adds a smoke layer to the ballista tower that idles with the tower and, on each frame, follows
 * the tower clip's "smoke" point.
 */
using UnityEngine;

public class BallistaTowerView : TowerView2d {
    [SerializeField]
    private UnitAnimator SmokeAnimator2D;

    protected override void ShowIdleAnimation(float localTime)
    {
        base.ShowIdleAnimation(localTime);
        SmokeAnimator2D.PlayAction(UnitAnimator.State.idle, true, localTime);
    }

    protected override void SetFrame(float localTime)
    {
        base.SetFrame(localTime);

        var pos = animator2D.GetPoint("smoke");
        // A point equal to the animator's own position is taken to mean the current frame has no
        // smoke point, so the smoke layer is hidden.
        if (pos == animator2D.transform.position)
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

}
