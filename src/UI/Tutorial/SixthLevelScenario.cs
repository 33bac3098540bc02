/*
 * Runs a level tutorial as a chain of callbacks, each registered only when the previous step
 * completes. The steps are: first dialog, highlight the buff-open button, highlight the Holy Rock
 * buff item, show a path and move the camera, then wait for any cell click. tutorialManager always
 * holds the highlight panel currently shown, and each step replaces it. Break and OnFinish stop
 * whichever highlight is current. The level-win handler, set in Start, saves completion, shows the
 * second dialog, and then shows the win panel.
 */
using UnityEngine;
using UnityEngine.Events;
namespace UI.Tutorial
{
    using System.Linq;

	public class SixthLevelScenario : BaseScenario
	{
		/// <summary>
		/// Index 0 is shown when the tutorial starts; index 1 is shown on level win.
		/// </summary>
		private readonly int[] dialogIds = { 18, 19 };
		/// <summary>
		/// Looked up with GameObject.Find in Start; Find returns null when no active object has
		/// this name.
		/// </summary>
		private const string cellName = "x 12 y 7";
		private LevelGUIManager levelGuiManager;

		private Panel tutorialManager;
		private DialogPanel dialogPanel;

		/// <summary>
		/// The click handlers are kept in fields so Break can unsubscribe them if the tutorial is
		/// interrupted.
		/// </summary>
		private UnityAction onBuffOpenBtnClick;
		private UnityAction onBuffItemClick;

		private GameObject cellObj;

		public override void Start(BaseGUIManager manager)
		{
			this.levelGuiManager = (LevelGUIManager)manager;
            levelGuiManager.BuffPanel.ShowBuffSelect();
			Step = 39;
			cellObj = GameObject.Find(cellName);
			// This must come after levelGuiManager is assigned, because AssertPossibility
			// subscribes to BuffPanel.OnOpen.
			AssertPossibility();

			dialogPanel = levelGuiManager.ShowDialogPanel(dialogIds[0], true, true, false, false);
			dialogPanel.OnClose += delegate
            {
                levelGuiManager.LevelView.PauseGame();
                levelGuiManager.BuffPanel.SetBuffOpenBtnEnabled(true);
                tutorialManager = Panel.Show(levelGuiManager, levelGuiManager.BuffPanel.BuffOpenBtn.gameObject, true, 1f);
                tutorialManager.ShowSelect(levelGuiManager.BuffPanel.BuffOpenBtn.transform.position, 1f, -10000f, false, true, 180);
                tutorialManager.SetUIObjectOnTopOfSwf(levelGuiManager.BuffPanel.BuffOpenBtn.gameObject);
                onBuffOpenBtnClick = delegate
                {
                    LogStep();
                    if (tutorialManager != null)
                    {
                        tutorialManager.Hide();
                    }
                    levelGuiManager.LevelView.PauseGame();
                    tutorialManager.SetCollidersEnabled(false);
                    // The handler unsubscribes itself, so later clicks on the buff button behave
                    // normally.
                    levelGuiManager.BuffPanel.BuffOpenBtn.onClick.RemoveListener(onBuffOpenBtnClick);
                    // The Holy Rock item is looked up and highlighted only once the buff panel
                    // background has finished growing.
                    levelGuiManager.BuffPanel.onBuffPanelBgGrowFinish += () =>
                    {
                        Debug.Log("onBuffPanelBgGrowFinish");
                        var buff = levelGuiManager.BuffPanel.ItemList.FirstOrDefault(f => f.data.id == BuffTypeData.HolyRockId);
                        ShowBuffItem(buff);
                    };
                };
                levelGuiManager.BuffPanel.BuffOpenBtn.onClick.AddListener(onBuffOpenBtnClick);
			};

			// Plain assignment replaces any earlier win handler, so only this tutorial's win flow
			// runs.
			levelGuiManager.LevelView.OnLevelWin = null;
			levelGuiManager.LevelView.OnLevelWin = delegate
			{
                Main.Instance.player.SaveCompleteScenario("SixthLevel");
				dialogPanel = levelGuiManager.ShowDialogPanel(dialogIds[1], true, true, false, false);
                levelGuiManager.NeedForceCloseOpenedPanel = true;
				dialogPanel.OnClose += delegate
				{
					levelGuiManager.NeedForceCloseOpenedPanel = false;
					// The win panel appears one frame after the closing dialog is dismissed, once
					// NeedForceCloseOpenedPanel has been cleared.
					levelGuiManager.InvokeAfterWaitFrame(levelGuiManager.ShowWinLevelPanel);
				};
			};

			// On a loss, UI colliders are re-enabled and the current highlight is stopped, but
			// only if a highlight was ever created.
			levelGuiManager.LevelView.OnLevelLose += delegate(int arg1, int arg2)
			{
				if (tutorialManager != null)
				{
					Panel.SetUICollidersEnabled(true);
					tutorialManager.Stop();
				}
			};
		}

		/// <summary>
		/// Besides the asserts, this mutates player data: a missing Holy Rock entry is added as 1,
		/// a count of 0 becomes 1, and a count of 3 is left alone. It also asserts that the
		/// location of level 38 has no pre- or post-dialog ids.
		/// </summary>
		private void AssertPossibility()
		{
			foreach (var dialogId in dialogIds)
			{
				Debug.AssertFormat(DialogData.itemDic.ContainsKey(dialogId),
					"В админке не хватает диалога {0} для туториала", dialogId);
			}
			levelGuiManager.BuffPanel.OnOpen += delegate
			{
				Debug.AssertFormat(levelGuiManager.BuffPanel.ItemList.FirstOrDefault(f => f.data.id == BuffTypeData.HolyRockId) != null,
					"В панели бафов нет бафа Holy Rock id {0} для туториала", BuffTypeData.HolyRockId);
			};
			var player = Main.Instance.player;

			#region Give some holy magic

			if (!player.Model.buffDict.ContainsKey(BuffTypeData.HolyRockId))
			{
                player.Model.buffDict.Add(BuffTypeData.HolyRockId, 1);
			}
			else if (player.Model.buffDict[BuffTypeData.HolyRockId] < 1)
			{
				player.Model.buffDict[BuffTypeData.HolyRockId] = 1;
			}

			#endregion

			var location = LocationData.GetLocationByLevel(38);
			Debug.AssertFormat(location.preDialogId == 0 && location.postDialogId == 0,
				"Нужно удалить preDialogId и postDialogId в LevelIcon. На локации {0} они захачены в туториале",
				LocationData.GetLocationByLevel(38).id);
		}

		/// <summary>
		/// If no highlight exists yet (the first dialog is still open), Break returns before
		/// base.Break and cleanup. Otherwise it removes both click handlers, hides the path, and
		/// restores buff selection.
		/// </summary>
		public override void Break()
		{
			if (tutorialManager == null)
			{
				return;
			}
			base.Break();
			if (onBuffOpenBtnClick != null)
			{
				levelGuiManager.BuffPanel.BuffOpenBtn.onClick.RemoveListener(onBuffOpenBtnClick);
			}
			if (onBuffItemClick != null)
			{
				var buff = levelGuiManager.BuffPanel.ItemList.FirstOrDefault(f => f.data.id == BuffTypeData.HolyRockId);
				if (buff != null)
				{
					buff.Button.onClick.RemoveListener(onBuffItemClick);
				}
			}
			if (tutorialManager != null)
			{
				tutorialManager.Stop();
			}
			levelGuiManager.LevelView.Layers.path.HidePath();
            levelGuiManager.BuffPanel.ShowBuffSelect();

			OnFinish();
		}

		/// <summary>
		/// The highlight moves from the buff item to the target cell. The cell highlight and click
		/// handler are registered only after the forced camera move finishes.
		/// </summary>
		private void ShowBuffItem(BuffItem buffItem)
		{
			buffItem.UpdateView();
			tutorialManager = Panel.Show(levelGuiManager, buffItem.gameObject, true, 1f);
			tutorialManager.ShowSelect(buffItem.transform.position, 1f, -10000, false, true);
			tutorialManager.SetUIObjectOnTopOfSwf(buffItem.gameObject);
			onBuffItemClick = delegate
			{
				LogStep();
				buffItem.Button.onClick.RemoveListener(onBuffItemClick);
				if (tutorialManager != null)
				{
					tutorialManager.Hide();
				}
                levelGuiManager.LevelView.PauseGame();
                // The path target is the cell object's world position converted to model
                // coordinates.
                levelGuiManager.LevelView.Layers.path.ShowPath(levelGuiManager.LevelView.ToModel(cellObj.transform.position));
				levelGuiManager.LevelView.Layers.camera.SetForceMovePositionY(10f);
				// The forced camera move cannot be interrupted until it ends; the finish handler
				// turns interruption back on.
				levelGuiManager.LevelView.Layers.camera.CanBreakForceMove = false;
				levelGuiManager.LevelView.Layers.camera.onForceMovePositionFinish += delegate
                {
					levelGuiManager.LevelView.Layers.camera.CanBreakForceMove = true;
					tutorialManager = Panel.Show(levelGuiManager, cellObj, true, 1f);
					tutorialManager.ShowSelect(cellObj.transform.position, 1f, -10000, false, false);
                    levelGuiManager.LevelView.OnCellClick += OnCellClick; 
				};
			};
			buffItem.Button.onClick.AddListener(onBuffItemClick);
		}

		/// <summary>
		/// Any cell click counts as completion; the handler unsubscribes itself so it runs once.
		/// </summary>
		private void OnCellClick(CellView cellView)
		{
			LogStep();
			levelGuiManager.LevelView.OnCellClick -= OnCellClick;
			OnFinish();
		}

		private void OnFinish()
		{
			if (tutorialManager != null)
			{
				tutorialManager.Stop();
			}
		}
	}
}
