/*
 * Adds a back layer to a tower that idles and advances frames together with the main animator.
 */
using UnityEngine;

public class CenserBeaterTowerView : TowerView2d {

    [SerializeField]
    protected UnitAnimator BackAnimator2D;

    protected override void ShowIdleAnimation(float localTime)
    {
        base.ShowIdleAnimation(localTime);
        BackAnimator2D.PlayAction(UnitAnimator.State.idle, true, localTime);
    }

    protected override void SetFrame(float localTime)
    {
        base.SetFrame(localTime);
        BackAnimator2D.SetFrame(localTime);
    }
}
