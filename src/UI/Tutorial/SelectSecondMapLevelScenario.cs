/*
 * Leads the player from the map to starting the second level. One frame after Start, it highlights
 * the second level icon and swaps the map's click handler. On a click, it waits for the map to
 * close, opens the start panel for level 33's location, and highlights Play, whose click stops the
 * tutorial and saves completion. Without the "FortuneBg.png" sprite, the old click handler is
 * restored and completion is saved at once.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Tutorial {
	public class SelectSecondMapLevelScenario : BaseScenario {
		private MapGUIManager mapGuiManager;
		private Panel tutorialManager;
		/// <summary>
		/// Click handler in place before this scenario; it is put back only on the missing-sprite
		/// path.
		/// </summary>
		private System.Action<ChapterData.LocationIcon> oldOnMapItemClick;

		private float swfEffectZOrder = -9000f;
		private float selectScale = 1.5f;

		public override void Start(BaseGUIManager manager) {
			base.Start(manager);
			mapGuiManager = (MapGUIManager)manager;
			Step = 18;
			AssertPossibility();

			mapGuiManager.InvokeAfterWaitFrame(() => {
				// Takes the second entry in the dictionary's value order; AssertPossibility checks
				// that Count is above 1.
				var secondLevelGo = mapGuiManager.MapLevelItemDict.Values.ToList()[1].gameObject;
				tutorialManager = Panel.Show(mapGuiManager, secondLevelGo);
				tutorialManager.ShowSelect(secondLevelGo.transform.position, 1, swfEffectZOrder);
				tutorialManager.SetUIObjectOnTopOfSwf(secondLevelGo);
				secondLevelGo.GetComponentInChildren<Button>().onClick.AddListener(() => {
					if(tutorialManager != null) {
						tutorialManager.Hide();
					}
				});

				oldOnMapItemClick = mapGuiManager.OnClick;
				mapGuiManager.OnClick = OnMapItemClick;
			}, 1);
		}

		private void OnMapItemClick(ChapterData.LocationIcon location) {
			LogStep();
			// Subscribed before PlayCloseAnim so the start panel opens only after the map has
			// closed.
			mapGuiManager.OnClose += () => {
				mapGuiManager.OpenStartLevelPanel(ChapterData.GetLocationByIconId(LocationData.GetLocationByLevel(33).id));

				mapGuiManager.StartLevelPanel.OnOpen += () => {
					if(!DLCManager.HasSprite("FortuneBg.png")) {
						mapGuiManager.OnClick = oldOnMapItemClick;
						if(tutorialManager != null) {
							tutorialManager.Stop();
						}
						Main.Instance.player.SaveCompleteScenario("SelectSecondMapLevel");
						return;
					}

					var playButton = mapGuiManager.StartLevelPanel.PlayBtn;
					tutorialManager = Panel.Show(mapGuiManager, playButton.gameObject, false);
					playButton.onClick.AddListener(() => {
						LogStep();
						if(tutorialManager != null) {
							tutorialManager.Stop();
						}
						Main.Instance.player.SaveCompleteScenario("SelectSecondMapLevel");
					});
					tutorialManager.HideSelect();
					// Waits ten frames before showing the Play highlight, hidden by HideSelect
					// just above.
					mapGuiManager.InvokeAfterWaitFrame(() => {
						tutorialManager.ShowSelect(playButton.transform.position, selectScale, swfEffectZOrder, false, true, 180);
					}, 10);
				};
			};
			mapGuiManager.PlayCloseAnim();
		}

		private void AssertPossibility() {
			var mapItems = mapGuiManager.MapLevelItemDict.Values.ToList();
			Debug.AssertFormat(mapItems.Count > 1 && mapItems[1] != null, "Не находит иконку второго уровня на карте для туториала");
		}

	}
}
