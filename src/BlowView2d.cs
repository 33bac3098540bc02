/*
 * Drives a 2D blow effect's animator from a local time and hides the effect's body once the
 * animator reports its attack action finished.
 */
using UnityEngine;

public class BlowView2d : BlowView
{
    [SerializeField]
    protected UnitAnimator animator2D;

    bool playIdle = true;

    void Start()
    {
        animator2D.onFinish += OnFinish;
    }

    protected override void SetFrame(float localTime)
    {
        if (!animator2D.IsReady)
        {
            return;
        }

        // Idle is queued only on the first ready frame; pre-attack and attack are then requested
        // on every frame with the same start time `started`.
        if (playIdle)
        {
            animator2D.PlayAction(UnitAnimator.State.idle, true, started);
            playIdle = false;
        }

        animator2D.PlayPreAction(UnitAnimator.State.preAttack, started);
        animator2D.PlayAction(UnitAnimator.State.attack, false, started);
        animator2D.SetFrame(localTime);
    }

    private void OnFinish(string actionName)
    {
        if (actionName == "attack0")
        {
            body.SetActive(false);
        }
    }
}
