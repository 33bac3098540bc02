/*
 * Animates a flag with two animators, each only once it is ready. The flag plays idle at the
 * current time, and the wave plays its attack action timed from the start time given to Init.
 */
using UnityEngine;

public class FlagView : MonoBehaviour
{
    private float startTime;

    [SerializeField] protected UnitAnimator flagAnimator2D;
    [SerializeField] protected UnitAnimator waveAnimator2D;

    public void Init(float localTime)
    {
        startTime = localTime;
    }

    public void DrawState(float localTime)
    {
        if (flagAnimator2D.IsReady)
        {
            flagAnimator2D.PlayAction(UnitAnimator.State.idle, true, localTime);
            flagAnimator2D.SetFrame(localTime);
        }

        if (waveAnimator2D.IsReady)
        {
            waveAnimator2D.PlayAction(UnitAnimator.State.attack, false, startTime);
            waveAnimator2D.SetFrame(localTime);
        }
    }
}
