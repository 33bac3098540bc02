/*
 * Adds a back layer to a blow effect. Each frame, after the base layer, it plays preAttack then
 * attack from the blow's start time.
 */
using UnityEngine;

public class Blow2View2d : BlowView2d
{
    [SerializeField]
    protected UnitAnimator backAnimator2D;

    protected override void SetFrame(float localTime)
    {
        base.SetFrame(localTime);

        // The back layer is skipped until its animator is ready; the base layer still runs.
        if (backAnimator2D.IsReady)
        {
            backAnimator2D.PlayPreAction(UnitAnimator.State.preAttack, started);
            backAnimator2D.PlayAction(UnitAnimator.State.attack, false, started);
            backAnimator2D.SetFrame(localTime);
        }
    }
}
