/*
 * Guides the player from the map to starting the first level. It begins after the chapter preview
 * finishes, or on map open if no preview is showing. It highlights the first level icon, and its
 * click opens the start panel for level 32's location. The player is then led through the tower
 * matching HOLY_POST_FIRST[0], the first tower-panel item, a last dialog and the Play button. Each
 * stage builds a new Panel held only in closures, and completion is saved on the Play click or
 * early when an expected item is missing.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Tutorial {
	public class SelectFirstMapLevelScenario : BaseScenario {
		private MapGUIManager mapGuiManager;
		/// <summary>
		/// Order of use: [1] on the map, [2] on the start panel, [0] before Play.
		/// </summary>
		private readonly int[] dialogIds = new[] {
			1,
			115,
			116,
		};

		/// <summary>
		/// Z order passed to every ShowSelect call here.
		/// </summary>
		private float swfEffectZOrder = -9000f;
		private float selectScale = 1.5f;

		public override void Start(BaseGUIManager manager) {
			base.Start(manager);
			mapGuiManager = (MapGUIManager)manager;
			Step = 1;
			// Runs after mapGuiManager is assigned, since the checks read MapLevelItemDict.
			AssertPossibility();

			// Если первый вход в игру, показываем сначала предзаставку
			if(Main.Instance.chapterPreviewManager.isOpen) {
				Main.Instance.chapterPreviewManager.onFinish += ShowDialog0;
				// Если просто первый вход на панель
			} else {
				// Starting from the preview's onFinish keeps the dialog from opening under the
				// preview.
				mapGuiManager.OnOpen += ShowDialog0;
			}
		}

		private void AssertPossibility() {
			foreach(var id in dialogIds) {
				Debug.AssertFormat(DialogData.itemDic.ContainsKey(id), "В админке не хватает диалога {0} для туториала", id);
			}
			Debug.AssertFormat(mapGuiManager.MapLevelItemDict.Values.First() != null, "Не находит иконку первого уровня на карте для туториала");
		}

		private void ShowDialog0() {
			mapGuiManager.InvokeAfterWaitFrame(() => {
				var dialogPanel = mapGuiManager.ShowDialogPanel(dialogIds[1], true, true, false, false);
				dialogPanel.OnClose += () => {
					// Подсвечивают первую иконку
					var firstLevelGo = mapGuiManager.MapLevelItemDict.Values.First().gameObject;
					var tutorialManager = Panel.Show(mapGuiManager, firstLevelGo);
					tutorialManager.ShowSelect(firstLevelGo.transform.position, 1, swfEffectZOrder);
					tutorialManager.SetUIObjectOnTopOfSwf(firstLevelGo);
					// A click on the icon itself only hides the highlight; the level opens through
					// OnClick below.
					firstLevelGo.GetComponentInChildren<Button>().onClick.AddListener(() => {
						if(tutorialManager != null) {
							tutorialManager.Hide();
						}
					});

					// Жмем на первую иконку уровня
					mapGuiManager.OnClick = (location) => {
						mapGuiManager.PlayCloseAnim();
						mapGuiManager.OpenStartLevelPanel(ChapterData.GetLocationByIconId(LocationData.GetLocationByLevel(32).id));
						tutorialManager.SetCollidersEnabled(false);

						// The current panel is handed on so ShowDialog1 can keep disabling its
						// colliders.
						mapGuiManager.StartLevelPanel.OnOpen += () => ShowDialog1(tutorialManager);
						LogStep();
					};
				};
			}, 1);// после анимации открытия панели
		}

		private void ShowDialog1(Panel tutorialManager) {
			var dialogPanel = mapGuiManager.ShowDialogPanel(dialogIds[2], false, true, true, true);
			dialogPanel.OnClose += () => {
				//Блокируем просев игрока на старт уровня
				tutorialManager.SetCollidersEnabled(false);
				mapGuiManager.Invoke(0.2f, () => { // без таймаута просевает сильно в анимацию head
					// Подсвечивают башню
					var towerItem = mapGuiManager.StartLevelPanel.towerItemList.FirstOrDefault(f => f.Data != null && f.Data.Id == TowerTypeData.HOLY_POST_FIRST[0]);
					// When the tower is absent from the start panel, the scenario is saved as
					// complete and stopped instead of waiting for a click.
					if(towerItem == null) {
						Main.Instance.player.SaveCompleteScenario("SelectFirstMapLevel");
						if(tutorialManager != null) {
							tutorialManager.Stop();
						}
						return;
					}
					var towerGo = towerItem.gameObject;
					// Reassigning the parameter makes the nested click handlers act on this new
					// panel.
					tutorialManager = Panel.Show(mapGuiManager, towerGo);
					tutorialManager.ShowSelect(towerItem.transform.position, 1, swfEffectZOrder);

					towerItem.GetComponent<Button>().onClick.AddListener(() => {
						tutorialManager.HideSelect();
						tutorialManager.SetCollidersEnabled(false);
						LogStep();
						mapGuiManager.Invoke(0.5f, () => { // без таймаута просевает сильно в анимацию головы
							var towerInfoItem = mapGuiManager.StartLevelPanel.TowerPanel.buildItemList.FirstOrDefault();
							if(towerInfoItem == null) {
								Main.Instance.player.SaveCompleteScenario("SelectFirstMapLevel");
								if(tutorialManager != null) {
									tutorialManager.Stop();
								}
								return;
							}
							// The item's InfoBtn stays disabled; nothing in this class re-enables
							// it.
							towerInfoItem.InfoBtn.enabled = false;
							var tutorialObj = towerInfoItem.gameObject;
							tutorialManager = Panel.Show(mapGuiManager, tutorialObj);
							tutorialManager.ShowSelect(towerInfoItem.transform.position, 1, swfEffectZOrder);
							towerInfoItem.GetComponent<Button>().onClick.AddListener(() => {
								// A non-highlighting Panel over Play keeps the player from
								// starting before the last dialog.
								tutorialManager = Panel.Show(mapGuiManager, mapGuiManager.StartLevelPanel.PlayBtn.gameObject, false);
								tutorialManager.SetCollidersEnabled(false);
								LogStep();
								tutorialManager.Hide();

								ShowDialog2();
							});
						});
					});
				});
			};
		}

		private void ShowDialog2() {
			var dialogPanel = mapGuiManager.ShowDialogPanel(dialogIds[0], false, true, true, true);
			dialogPanel.OnClose += () => {
				//Переход к основным
				var tutorialManager = Panel.Show(mapGuiManager, mapGuiManager.StartLevelPanel.PlayBtn.gameObject, false);
				// Play ends the tutorial: the panel stops and completion is saved.
				mapGuiManager.StartLevelPanel.PlayBtn.onClick.AddListener(() => {
					if(tutorialManager != null) {
						tutorialManager.Stop();
					}
					Main.Instance.player.SaveCompleteScenario("SelectFirstMapLevel");
					LogStep();
				});
				tutorialManager.HideSelect();
				// The Play highlight comes back half a second after the dialog closes.
				mapGuiManager.Invoke(0.5f, () => { // без таймаута просевает сильно в анимацию head
					tutorialManager.ShowSelect(mapGuiManager.StartLevelPanel.PlayBtn.transform.position, selectScale, swfEffectZOrder, false, true, 180);
				});

			};
		}
	}
}
