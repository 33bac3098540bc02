namespace Garmerel.Log.Widget
{
	using UnityEngine;

	/// <summary>
	/// A panel of the debug HUD, shown under a HUDNode: it is set up once when it starts and
	/// redrawn every frame, and closes itself through its ParentNode.
	/// </summary>
	public abstract class HUDWidget : MonoBehaviour
	{
		public HUDNode ParentNode
		{
			get { return GetComponentInParent<HUDNode>(); }
		}

		public abstract void Initialize();

		public abstract void Draw();

		private void Start()
		{
			Initialize();
		}

		private void Update()
		{
			Draw();
		}
	}

	/// <summary>
	/// The debug HUD's place for widgets; dismissing closes the widgets shown under it.
	/// </summary>
	public class HUDNode : MonoBehaviour
	{
		public void DismissWidget()
		{
			foreach (var widget in GetComponentsInChildren<HUDWidget>())
			{
				Destroy(widget.gameObject);
			}
		}
	}
}
