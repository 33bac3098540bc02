namespace Garmerel.Log.Widget
{
	using UnityEngine;
	using UnityEngine.UI;

	public class ScreenInfoWidget : HUDWidget
	{
		//объект в который записывается ширина экрана
		[SerializeField]
		private Text _horizontalText;

		//объект в который записывается высота экрана
		[SerializeField]
		private Text _verticalText;

		public override void Initialize()
		{

		}

		/// <summary>
		/// The size is re-read on every Draw so the text follows resolution or orientation changes.
		/// </summary>
		public override void Draw()
		{
			_horizontalText.text = Screen.width.ToString();
			_verticalText.text = Screen.height.ToString();
		}
	}
}
