/*
 * Runs the open and close animations of a UI panel and the callbacks that follow them. Awake
 * caches the Animator and the scene's BaseGUIManager. Play*Anim set the animator's "Speed" sign
 * and lock manager interaction; the matching *AnimFinish call unlocks it and fires OnOpen or
 * OnClose once. Without an Animator, the finish step runs at once.
 */
using UnityEngine;
using System;

public class BasePanel : MonoBehaviour
{
	public Action OnOpen;
	public Action OnClose;

	protected Animator openAnimator;

	[SerializeField] private bool openOnStart = true;

	public RectTransform RectTransform { get; set; }

	protected UI.BaseGUIManager manager;

	protected virtual void Awake()
	{
		RectTransform = GetComponent<RectTransform>();
		openAnimator = GetComponent<Animator>();
		
		manager = FindObjectOfType<UI.BaseGUIManager>();
	}

	protected virtual void Start()
	{
		if (openOnStart)
		{
			Open();
		}
	}

	public void Open()
	{
		PlayOpenAnim();
	}

	public virtual void Close()
	{
		// Each Close call adds a Destroy handler, so the panel is removed once the close finish
		// runs.
		OnClose += () => Destroy(gameObject);
		PlayCloseAnim();
	}

	public virtual void OnOpenAnimFinish()
	{
		// Speed is 1 while opening and -1 while closing, so an open-finish event that arrives
		// during close playback is ignored.
		if (openAnimator != null && openAnimator.GetFloat("Speed") < 0)
			return;
		manager.IteractionLocked = false;
		if (OnOpen != null) OnOpen();
		// Cleared after firing, so OnOpen handlers run only once.
		OnOpen = null;
	}

	public virtual void OnCloseAnimFinish()
	{
		if (openAnimator != null && openAnimator.GetFloat("Speed") > 0)
			return;
		manager.IteractionLocked = false;
		if (OnClose != null) OnClose();
		OnClose = null;
	}

   

	public virtual void PlayOpenAnim()
	{
		if (openAnimator == null)
		{
			OnOpenAnimFinish();
			return;
		}
		// Skips retriggering while state layer 0 is already in "Open", which keeps interaction
		// locked only once per play.
		if (openAnimator.GetCurrentAnimatorStateInfo(0).IsName("Open"))
			return;
		openAnimator.SetFloat("Speed", 1);
		openAnimator.SetTrigger("Open");
		manager.IteractionLocked = true;
	}

	public virtual void PlayCloseAnim()
	{
		if (openAnimator == null)
		{
			OnCloseAnimFinish();
			return;
		}
		if (openAnimator.GetCurrentAnimatorStateInfo(0).IsName("Close"))
			return;
		openAnimator.SetFloat("Speed", -1);
		openAnimator.SetTrigger("Close");
		manager.IteractionLocked = true;
	}
}
