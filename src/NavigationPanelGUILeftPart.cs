/*
 * Opens and closes a panel through one Animator: the "Speed" parameter is set to 1 with the "Open"
 * trigger, or to -1 with the "Close" trigger. Each finish handler checks the sign of Speed, so
 * only the handler for the current direction runs, calls its callback once and then clears it.
 */
using UnityEngine;
using UnityEngine.UI;

public class NavigationPanelGUILeftPart : MonoBehaviour
{
    public System.Action OnOpen;
    public System.Action OnClose;

    [SerializeField]
    private Animator openAnimator;

    public void OnOpenAnimFinish()
    {
        // A negative Speed means a close is playing, so a late open-finish event is ignored and
        // OnOpen is kept for the next real open.
        if (openAnimator.GetFloat("Speed") < 0f)
        {
            return;
        }

        if (OnOpen != null)
        {
            OnOpen();
        }

        OnOpen = null;
    }

    public void OnCloseAnimFinish()
    {
        if (openAnimator.GetFloat("Speed") > 0f)
        {
            return;
        }

        if (OnClose != null)
        {
            OnClose();
        }

        OnClose = null;
    }

    public void Open()
    {
        if (Main.Instance.NeedNavigationPanelLeftPartOpen)
        {
            PlayOpenAnim();
        }
    }

    public void Close()
    {
        PlayCloseAnim();
    }

    private void PlayOpenAnim()
    {
        if (openAnimator.GetCurrentAnimatorStateInfo(0).IsName("Open"))
        {
            return;
        }

        openAnimator.enabled = true;
        openAnimator.SetFloat("Speed", 1f);
        openAnimator.SetTrigger("Open");
    }

    private void PlayCloseAnim()
    {
        if (openAnimator.GetCurrentAnimatorStateInfo(0).IsName("Close"))
        {
            return;
        }

        openAnimator.enabled = true;
        openAnimator.SetFloat("Speed", -1f);
        openAnimator.SetTrigger("Close");
    }
}
