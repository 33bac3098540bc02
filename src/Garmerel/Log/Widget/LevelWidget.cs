/*
 * Debug panel that marks a level as won. Each of the three star buttons calls SaveProgress(true)
 * and then dismisses the widget. On a level scene, SaveProgress only sets the LevelView model's
 * FakeWin flag. Elsewhere it finds the level icon by the dot id typed into LevelDotID, saves debug
 * progress for it, and reloads the map scene if that scene is shown.
 */
namespace Garmerel.Log.Widget
{
	using UnityEngine;
	using UnityEngine.UI;
	using Debug = global::Debug;

	public class LevelWidget : HUDWidget
	{
		public Text	LevelDotID;

		public Text	LevelLabel;

		public Button	WinStar1;

		public Button	WinStar2;

		public Button	WinStar3;

		public Button CloseBtn;

		public override void Initialize()
		{
			WinStar1.onClick.AddListener(OnClickWin1);
			WinStar2.onClick.AddListener(OnClickWin2);
			WinStar3.onClick.AddListener(OnClickWin3);
			CloseBtn.onClick.AddListener(OnClose);

			ChapterData locationChaoter;
			// Checking Main.Instance for null lets the widget initialise before Main exists. The
			// label keeps its text when ChapterId is not in ChapterDic.
			if(Main.Instance != null && ChapterData.ChapterDic.TryGetValue(Main.Instance.ChapterId, out locationChaoter))
			{
				LevelLabel.text = locationChaoter.Title;
			}
		}

		public override void Draw()
		{

		}

		#region methods

		private void OnClickWin1()
		{
			Debug.LogFormat("OnClickWin1");

			SaveProgress(true);

			OnClose();
		}

		private void OnClickWin2()
		{
			Debug.LogFormat("OnClickWin2");

			SaveProgress(true);

			OnClose();
		}

		private void OnClickWin3()
		{
			Debug.LogFormat("OnClickWin3");

			SaveProgress(true);

			OnClose();
		}

		private void OnClose()
		{
			ParentNode.DismissWidget ();
		}

		private void SaveProgress(bool fakeWin)
		{
			//на сцене уровня
			LevelView levelView = FindObjectOfType<LevelView>();
			// When a LevelView exists, the method stops after setting FakeWin, so the dot id field
			// is not read at all.
			if(levelView != null)
			{
				levelView.Model.FakeWin = fakeWin;
				return;
			}

			if(Main.Instance == null)
				return;

			ChapterData locationChapter;
			if(!ChapterData.ChapterDic.TryGetValue(Main.Instance.ChapterId, out locationChapter))
				return;

			// Throws on non-numeric text. An id with no matching icon ends the method without
			// saving.
			int dotId = int.Parse(LevelDotID.text);

			ChapterData.LocationIcon icon = locationChapter.GetLocationByDotID(dotId);
			if(icon == null)
				return;

			LevelLabel.text = icon.Title;

			if(Main.Instance.player == null)
				return;

			PlayerController player = Main.Instance.player;

			//на сцене карты
			//закрываем уровень как выигранный
			player.SaveDebugProgress (icon.IconId, fakeWin);

			if(Main.Instance.IsOnMapScene)
			{
				Main.Instance.LoadMapScene();
			}
		}

		#endregion
	}
}
