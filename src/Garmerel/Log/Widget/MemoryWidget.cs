namespace Garmerel.Log.Widget
{
	using UnityEngine;
	using UnityEngine.UI;
	using System.Collections;

	using Garmerel.Native.Crossplatform;

	/// <summary>
	/// Shows used RAM, refreshed every frequency seconds while the widget's object is active.
	/// </summary>
	public class MemoryWidget : HUDWidget
	{
		//объект в который записывается информация о памяти в текстовом формате
		[SerializeField]
		private Text _memoryText;

		private string _memorySize;

		//частота обновления информации
		public float frequency = 0.5f;

		public override void Initialize()
		{
			StartCoroutine(CalculateCoroutine());
		}

		public override void Draw()
		{

		}

		private IEnumerator CalculateCoroutine()
		{
			while (true)
			{

				// Needs DeviceInfo.Init to have run, since UsedRamMemory calls the Java class it
				// sets up.
				_memoryText.text = DeviceInfo.UsedRamMemory + "Mb";
				yield return new WaitForSeconds(frequency);

			}

		}

	}
}
