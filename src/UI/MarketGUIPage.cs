/*
 * Holds the animator and rect of one market page, and forwards its scroll-animation finish to the
 * manager that Load sets.
 */
using UnityEngine;

namespace UI
{
	public class MarketGUIPage : MonoBehaviour
	{
		[SerializeField]
		Animator animator;
		[SerializeField]
		MarketGUIManager manager;
		[SerializeField]
		RectTransform rectTransform;

		public Animator Animator
		{
			get
			{
				return animator;
			}
		}
		public RectTransform RectTransform
		{
			get
			{
				return rectTransform;
			}
		}

		public void OnScrollAnimFinish()
		{
			manager.OnScrollAnimFinish();
		}
		public void Load(MarketGUIManager manager)
		{
			this.manager = manager;
		}
	}
}
