/*
 * Drives a two-part in-level tutorial that starts once the level GUI opens. An opening dialog
 * leads to a highlight on the cell named by cellName. The first click on that cell walks the
 * player through the build panel's first item and the confirm Yes button. A second click on the
 * same cell walks them through the Upgrade button, and then the normal speed button, whose click
 * finishes the tutorial. The current Panel lives in tutorialManager and is replaced at each stage,
 * and Break undoes every handler and colour change. Winning the level saves the scenario and shows
 * a closing dialog before the win panel.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Tutorial {
	public class SecondLevelScenario : BaseScenario {
		/// <summary>
		/// Looked up by this exact name in both Start and AssertPossibility; both tutorials
		/// highlight the same cell.
		/// </summary>
		private const string cellName = "x 6 y 8";
		private const float smallBtnSwfEffectScale = 0.7f;
		private const float cellHighlightScale = 2;
		/// <summary>
		/// Used by stage: [0] opens the level, [1] follows building, [2] follows the upgrade, [3]
		/// is shown on win; AssertPossibility checks that each is present in DialogData.itemDic.
		/// </summary>
		private readonly int[] dialogIds = new[] {
			8,
			123,
			108,
			9,
		};
		private LevelGUIManager levelGuiManager;
		private Panel tutorialManager;
		/// <summary>
		/// Stays null until the speed-button stage; Break checks it before removing a listener.
		/// </summary>
		private UnityAction onNextBtnClick;
		private GameObject cellObj;

		/// <summary>
		/// Only the cell lookup and the checks run immediately; all dialogs and highlights wait for
		/// manager.OnOpen so they appear over an open level GUI.
		/// </summary>
		public override void Start(BaseGUIManager manager) {
			levelGuiManager = (LevelGUIManager)manager;
			cellObj = GameObject.Find(cellName);
			AssertPossibility();
			Step = 20;

			manager.OnOpen += () => {
				var dialogPanel = levelGuiManager.ShowDialogPanel(dialogIds[0], true, true, false, false);
				dialogPanel.OnClose += () => {
					// Шагаем в поле
					levelGuiManager.LevelView.OnCellClick += OnFirstCellClick;
					tutorialManager = Panel.Show(levelGuiManager, cellObj, true, cellHighlightScale);
					tutorialManager.ShowSelect(cellObj.transform.position, 1, -10000, false, false);
				};

				// Setting null first drops any win handlers added earlier, so on a win only this
				// flow runs: save, dialogIds[3], then the win panel.
				levelGuiManager.LevelView.OnLevelWin = null;
				levelGuiManager.LevelView.OnLevelWin += () => {
					Main.Instance.player.SaveCompleteScenario("SecondLevel");
					dialogPanel = levelGuiManager.ShowDialogPanel(dialogIds[3], true, true, false, false);
					// Held true only while the closing dialog is open; the win panel is shown one
					// frame after it closes.
					levelGuiManager.NeedForceCloseOpenedPanel = true;
					dialogPanel.OnClose += () => {
						levelGuiManager.NeedForceCloseOpenedPanel = false;
						levelGuiManager.InvokeAfterWaitFrame(levelGuiManager.ShowWinLevelPanel, 1);
					};
				};
				levelGuiManager.LevelView.OnLevelLose += (level, wawe) => {
					// Still null if the level is lost before the opening dialog closed, and then
					// there is nothing to stop.
					if(tutorialManager != null) {
						Panel.SetUICollidersEnabled(true);
						tutorialManager.Stop();
					}
				};
			};
		}

		/// <summary>
		/// Each check logs through Debug.AssertFormat and does not stop Start.
		/// </summary>
		private void AssertPossibility() {
			foreach(var id in dialogIds) {
				Debug.AssertFormat(DialogData.itemDic.ContainsKey(id), "В админке не хватает диалога {0} для туториала", id);
			}
			Debug.AssertFormat(GameObject.Find(cellName) != null, "В LevelView нет ячейки-объекта с именем {0} для туториала", cellName);
			Debug.AssertFormat(Object.FindObjectOfType<NextWaveBtn>() != null, "Не получается найти кнопку пропуска волны для туториала");
			// Level 33's location must carry no pre- or post-dialog ids for this tutorial to run
			// as written.
			var locData = LocationData.GetLocationByLevel(33);
			Debug.AssertFormat(locData.preDialogId == 0 && locData.postDialogId == 0,
				"Нужно удалить preDialogId и postDialogId в LevelIcon. На локации {0} они захачены в туториале", LocationData.GetLocationByLevel(33).id);
		}

		public override void Break() {
			// Когда попадаем в сценарий из сэйвлоада
			if(tutorialManager == null) {
				return;
			}

			base.Break();

			// Первый туториал
			levelGuiManager.LevelView.OnCellClick -= OnFirstCellClick;
			// First() throws on an empty list, hence the count check; setting OnClick to null also
			// drops any other handlers on that item.
			if(levelGuiManager.BuildPanel.buildItemList.Count > 0) {
				var buildItem = levelGuiManager.BuildPanel.buildItemList.First();
				if(buildItem != null) {
					buildItem.OnClick = null;
				}
			}
			if(onNextBtnClick != null) {
				Object.FindObjectOfType<NextWaveBtn>().Button.onClick.RemoveListener(onNextBtnClick);
			}

			// Второй туториал
			levelGuiManager.LevelView.OnCellClick -= OnSecondCellClick;
			levelGuiManager.BuildPanel.OnOpen = null;

			// Only panels that are still active are closed, then the buff panel, colliders and
			// interaction are restored.
			if(levelGuiManager.ConfirmBuildPanel.gameObject.activeInHierarchy) {
				levelGuiManager.ConfirmBuildPanel.Close();
			}
			if(levelGuiManager.BuildPanel.gameObject.activeInHierarchy) {
				levelGuiManager.BuildPanel.Close();
			}
			levelGuiManager.BuffPanel.Open();
			tutorialManager.SetCollidersEnabled(true);
			levelGuiManager.IteractionLocked = false;

			OnFinish();
		}

		// ---TUTORIAL 1---
		private void OnFirstCellClick(CellView cellView) {
			LogStep();
			// Unsubscribing at once makes this handler run once per subscription.
			levelGuiManager.LevelView.OnCellClick -= OnFirstCellClick;
			var buildPanelItem = levelGuiManager.BuildPanel.buildItemList.First();
			tutorialManager.SetCollidersEnabled(false);
			// The highlight waits for BuildPanel.OnOpen; Break sets OnOpen to null, which removes
			// this handler.
			levelGuiManager.BuildPanel.OnOpen += () => {
				tutorialManager.HightlightUIObject(buildPanelItem.gameObject, true);
				tutorialManager.ShowSelect(buildPanelItem.transform.position);
				buildPanelItem.OnClick += () => {
					// The handler clears itself so later clicks on the item do nothing extra.
					buildPanelItem.OnClick = null;
					LogStep();
					tutorialManager.SetCollidersEnabled(false);
					tutorialManager.EnableUIButton(levelGuiManager.ConfirmBuildPanel.YesBtn.gameObject);
					// The No button greying, the Yes highlight and the Yes listener all run one
					// frame after the item click.
					levelGuiManager.InvokeAfterWaitFrame(() => {
						SetObjsColor(Color.grey, levelGuiManager.ConfirmBuildPanel.NoBtn.gameObject);
						tutorialManager.ShowSelect(levelGuiManager.ConfirmBuildPanel.YesBtn.transform.position, smallBtnSwfEffectScale);
						tutorialManager.SetUIObjectOnTopOfSwf(levelGuiManager.ConfirmBuildPanel.YesBtn.gameObject);
						tutorialManager.SetUIObjectOnTopOfSwf(levelGuiManager.ConfirmBuildPanel.BuyCurrencyPanel.panelObject);
						
						levelGuiManager.ConfirmBuildPanel.YesBtn.onClick.AddListener(() => {
							LogStep();
							if(tutorialManager != null) {
								tutorialManager.Hide();
							}
							// Undoes the grey set on No one frame earlier.
							SetObjsColor(Color.white, levelGuiManager.ConfirmBuildPanel.NoBtn.gameObject);
							var dialogPanel = levelGuiManager.ShowDialogPanel(dialogIds[1], true, true, false, false);
							dialogPanel.OnClose += () => {
								// The same cell is highlighted again, this time feeding
								// OnSecondCellClick.
								levelGuiManager.LevelView.OnCellClick += OnSecondCellClick;
								tutorialManager = Panel.Show(levelGuiManager, cellObj, true, cellHighlightScale);
								tutorialManager.ShowSelect(cellObj.transform.position, 1, -10000, false, false);
							};
						});
					}, 1);
				};
			};
		}

		// ---TUTORIAL 2---
		private void OnSecondCellClick(CellView cellView) {
			LogStep();
			// One-shot, like OnFirstCellClick.
			levelGuiManager.LevelView.OnCellClick -= OnSecondCellClick;
			tutorialManager.SetCollidersEnabled(false);
			// Sell and its price are greyed so Upgrade stands out; OnFinish sets them back to
			// white.
			SetObjsColor(Color.grey, levelGuiManager.ConfirmBuildPanel.SellBtn.gameObject, levelGuiManager.ConfirmBuildPanel.SellCurrencyPanel.panelObject);
			tutorialManager.EnableUIButton(levelGuiManager.ConfirmBuildPanel.UpgradeBtn.gameObject);
			levelGuiManager.InvokeAfterWaitFrame(() => {
				tutorialManager.ShowSelect(levelGuiManager.ConfirmBuildPanel.UpgradeBtn.transform.position, smallBtnSwfEffectScale);
				tutorialManager.SetUIObjectOnTopOfSwf(levelGuiManager.ConfirmBuildPanel.UpgradeBtn.gameObject);
				tutorialManager.SetUIObjectOnTopOfSwf(levelGuiManager.ConfirmBuildPanel.UpgradeCurrencyPanel.panelObject);
			}, 1);
				
			// Added immediately, while the Upgrade highlight itself waits one frame.
			levelGuiManager.ConfirmBuildPanel.UpgradeBtn.onClick.AddListener(() => {
				LogStep();
				tutorialManager.Hide(); // Должен стоять до шага
				LogStep();
				var dialogPanel = levelGuiManager.ShowDialogPanel(dialogIds[2], true, true, false, false);
				dialogPanel.OnClose += () => {
					var normalSpeedBtn = levelGuiManager.ProgressBarPanel.NormalSpeedButton;
					tutorialManager = Panel.Show(levelGuiManager, normalSpeedBtn.gameObject);
					tutorialManager.ShowSelect(normalSpeedBtn.transform.position, smallBtnSwfEffectScale, -10000, false, true, 0f, -35f);
					tutorialManager.SetUIObjectOnTopOfSwf(normalSpeedBtn.gameObject);
					// Kept in the field so OnNextBtnClick can remove the same delegate it added.
					onNextBtnClick = OnNextBtnClick;
					normalSpeedBtn.onClick.AddListener(onNextBtnClick);
				};
			});
		}

		/// <summary>
		/// Finishes the tutorial, then removes itself so later speed-button clicks no longer log
		/// steps.
		/// </summary>
		private void OnNextBtnClick() {
			LogStep();
			OnFinish();
			levelGuiManager.ProgressBarPanel.NormalSpeedButton.onClick.RemoveListener(onNextBtnClick);
		}

		/// <summary>
		/// Resets the colours that either tutorial greyed and stops the panel if one exists.
		/// </summary>
		private void OnFinish() {
			SetObjsColor(
						 Color.white,
						 levelGuiManager.ConfirmBuildPanel.NoBtn.gameObject,
						 levelGuiManager.ConfirmBuildPanel.SellBtn.gameObject,
						 levelGuiManager.ConfirmBuildPanel.SellCurrencyPanel.panelObject
						);
			if(tutorialManager != null) {
				tutorialManager.Stop();
			}
		}

		/// <summary>
		/// Only images and texts with alpha above 0 are recoloured, so fully transparent ones stay
		/// hidden. Color.grey and Color.white both have alpha 1, so an image at alpha 0.5 comes out
		/// fully opaque.
		/// </summary>
		private void SetObjsColor(Color color, params GameObject[] objs) {
			foreach(var obj in objs) {
				foreach(var image in obj.GetComponentsInChildren<Image>()) {
					if(image.color.a>0) {
						image.color = color;
					}
				}
				foreach(var text in obj.GetComponentsInChildren<Text>()) {
					if(text.color.a>0) {
						text.color = color;
					}
				}
			}
		}
	}
}
