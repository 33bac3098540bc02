/*
 * Runs a scripted tutorial on a level, using dialogs and a highlight overlay to walk the player
 * through building towers on three named cells and pressing the next-wave button. Start wires
 * handlers to the GUI manager's open event and starts a per-frame coroutine. Each stage subscribes
 * the next stage's handler from inside its own callbacks, so the main order is first cell, second
 * cell, then the next-wave button. The coroutine separately opens the third-cell stage once a
 * watched enemy has lived long enough. The overlay in tutorialManager is replaced at each stage
 * and shared with Break and OnFinish, which undo the subscriptions, colors and locks the stages
 * leave behind.
 */
namespace UI.Tutorial
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using UI;
	using UnityEngine;
	using UnityEngine.Events;
	using UnityEngine.UI;

	public class FirstLevelScenario : BaseScenario
	{
		/// <summary>
		/// Indices 0, 1 and 2 are used in that order: the opening dialog, the dialog opened by the
		/// enemy wait, and the dialog on level win. AssertPossibility checks that each id exists in
		/// DialogData.
		/// </summary>
		private readonly int[] dialogIds = { 2, 87, 3 };

		/// <summary>
		/// Compared in WaitEnemyCrtn against the level's LocalTime minus an enemy's BirthTime.
		/// </summary>
		private const float enemyWaitTime = 260;
		/// <summary>
		/// Looked up with GameObject.Find in Start, so each name must match a scene object's name
		/// exactly.
		/// </summary>
		private const string firstCellName = "x 3 y 8"; 
		private const string secondCellName = "x 6 y 8";
		private const string thirdCellName = "x 11 y 9";

		const float smallBtnSwfEffectScale = 0.7f;
		const float cellHighlightScale = 2f;

		LevelGUIManager levelGuiManager;
		Panel tutorialManager;
		DialogPanel dialogPanel;
		UnityAction onNextBtnClick;
		IEnumerator waitEnemyCrtn;
		/// <summary>
		/// Set only by Break when it runs before the first dialog is closed. The close handler of
		/// that dialog checks it.
		/// </summary>
		bool broken;

		GameObject firstCellObj;
		GameObject secondCellObj;
		GameObject thirdCellObj;

		NextWaveBtn nextWaveBtn;

		/// <summary>
		/// Null until the first cell is clicked. After that it is reused by the enemy wait and by
		/// the third-cell stage.
		/// </summary>
		BuildItem saltCatapult;
		BuildItem holyPost;

		public FirstLevelScenario()
		{
			
		}

		public override void Start(BaseGUIManager manager)
		{
			base.Start(manager);
			Step = 3;

			levelGuiManager = (LevelGUIManager)manager;
			firstCellObj = GameObject.Find(firstCellName);
			secondCellObj = GameObject.Find(secondCellName);
			thirdCellObj = GameObject.Find(thirdCellName);

			nextWaveBtn = GameObject.FindObjectOfType<NextWaveBtn>();

			// Runs after the lookups above, so its checks see the found button.
			AssertPossibility();

			// All dialog, win and lose wiring waits until the manager opens; only the coroutine
			// below starts at once.
			manager.OnOpen += delegate () {

				dialogPanel = levelGuiManager.ShowDialogPanel(dialogIds[0], true);
				dialogPanel.OnClose += delegate () {

					// Back closes this dialog just before Break; after a break nothing goes on.
					if(broken) {
						return;
					}
					// The overlay is first created here, so until this dialog closes
					// tutorialManager stays null, which is the case Break handles on its own.
					tutorialManager = Panel.Show(levelGuiManager, firstCellObj, true, cellHighlightScale);					
					tutorialManager.ShowSelect(firstCellObj.transform.position, 1);
					levelGuiManager.LevelView.OnCellClick += OnFirstCellClick;
				};

				// Cleared first so that the tutorial's handler replaces any earlier win handler
				// instead of being added next to it.
				levelGuiManager.LevelView.OnLevelWin = null;
				levelGuiManager.LevelView.OnLevelWin = delegate () {

					Main.Instance.player.SaveCompleteScenario("FirstLevel");
					dialogPanel = levelGuiManager.ShowDialogPanel(dialogIds[2], true, true, false, false);
					// Held true while the closing dialog is up and reset when it closes, just
					// before the win panel is scheduled.
					levelGuiManager.NeedForceCloseOpenedPanel = true;
					dialogPanel.OnClose += delegate () {

						levelGuiManager.NeedForceCloseOpenedPanel = false;
						levelGuiManager.InvokeAfterWaitFrame(levelGuiManager.ShowWinLevelPanel, 1);

					};
				};

				levelGuiManager.LevelView.OnLevelLose += delegate (int arg1, int arg2) {

					if(tutorialManager != null) {
						
						// On a loss, an active overlay is stopped and UI colliders are turned back
						// on through Panel.
						Panel.SetUICollidersEnabled(true);
						tutorialManager.Stop();
					}
				};
			};

			// The enumerator is kept in a field so that Break can stop this exact coroutine.
			waitEnemyCrtn = WaitEnemyCrtn();
			levelGuiManager.StartCoroutine(waitEnemyCrtn);
		}

		/// <summary>
		/// Reports missing tutorial data through Debug.AssertFormat; the build-item checks run only
		/// when the build panel opens, since they read its item list at that time.
		/// </summary>
		void AssertPossibility()
		{
			for(var i = 0; i < dialogIds.Length; i++)
			{
				var dialogId = dialogIds[i];
				Debug.AssertFormat(DialogData.itemDic.ContainsKey(dialogId), 
					"В админке не хватает диалога {0} для туториала", dialogId);
			}

			Debug.AssertFormat(true,"В LevelView нет ячейки-объекта с именем {0} для туториала", firstCellName);
			Debug.AssertFormat(true, "В LevelView нет ячейки-объекта с именем {0} для туториала", secondCellName);
			Debug.AssertFormat(true, "В LevelView нет ячейки-объекта с именем {0} для туториала", thirdCellName);

			Debug.AssertFormat(nextWaveBtn != null, "Не получается найти кнопку пропуска волны для туториала");
			levelGuiManager.BuildPanel.OnOpen += delegate () {

				// FirstOrDefault yields null when no item has the id, which fails the assertion.
				Debug.AssertFormat(levelGuiManager.BuildPanel.buildItemList.FirstOrDefault(f => f.Data.Id == TowerTypeData.SALT_CATAPULT[0] ), 
					"В панели постройки башен нет соляной катапульты id {0} для туториала", TowerTypeData.SALT_CATAPULT[0]);

				Debug.AssertFormat(levelGuiManager.BuildPanel.buildItemList.FirstOrDefault(f => f.Data.Id == TowerTypeData.HOLY_POST_SECOND[0]), 
					"В панели постройки башен нет святого гарнизона id {0} для туториала", TowerTypeData.HOLY_POST_SECOND[0]);
			};

			// Asserts that the location for level 32 carries no pre- or post-dialog ids.
			var location = LocationData.GetLocationByLevel(32);
			Debug.AssertFormat(location.preDialogId == 0 && location.postDialogId == 0,
				"Нужно удалить preDialogId и postDialogId в LevelIcon. На локации {0} они захачены в туториале", LocationData.GetLocationByLevel(32).id);
		}

		public override void Break()
		{	
			Debug.LogFormat("Break!");

			// A null overlay means the first dialog was never closed, so no stage handlers are
			// attached: the enemy wait is stopped, the dialog's close does not go on, and the screen
			// is released from the tutorial as Panel.Stop would do.
			if(tutorialManager == null) {
				broken = true;
				base.Break();
				levelGuiManager.StopCoroutine(waitEnemyCrtn);
				levelGuiManager.TutorialScenarios = null;
				return;
			}

			base.Break();

			// Removing a handler that was never added does nothing for C# events, so every cell
			// handler can be removed without knowing which stage was reached.
			levelGuiManager.LevelView.OnCellClick -= OnFirstCellClick;
			levelGuiManager.LevelView.OnCellClick -= OnThirdCellClick;

			if(saltCatapult != null)
			{
				// Assigning null drops every click handler on the item, including a pending
				// tutorial one.
				saltCatapult.OnClick = null;
			}

			if(holyPost != null)
			{
				holyPost.OnClick = null;
			}

			if( onNextBtnClick != null)
			{
				// onNextBtnClick is set only once stage two's Yes has been pressed, and
				// RemoveListener needs that same delegate instance.
				nextWaveBtn.Button.onClick.RemoveListener(onNextBtnClick);
			}

			levelGuiManager.LevelView.OnCellClick -= OnSecondCellClick;

			// Undoes the grey tint that the build stages put on the No button.
			SetObjsColor(Color.white, levelGuiManager.ConfirmBuildPanel.NoBtn.gameObject);
			// Setting null removes every build-panel open handler the stages added, and the one
			// from AssertPossibility as well.
			levelGuiManager.BuildPanel.OnOpen = null;		

			if(levelGuiManager.ConfirmBuildPanel.gameObject.activeInHierarchy){
				levelGuiManager.ConfirmBuildPanel.Close();
			}	

			if(levelGuiManager.BuildPanel.gameObject.activeInHierarchy){
				levelGuiManager.BuildPanel.Close();
			}		

			levelGuiManager.BuffPanel.Open();

			tutorialManager.SetCollidersEnabled(true);
			levelGuiManager.IteractionLocked = false;

			levelGuiManager.StopCoroutine(waitEnemyCrtn);

			// OnFinish stops the overlay and resets the confirm panel's colors.
			OnFinish();
		}
			
		/// <summary>
		/// Stage one. The clicked cell is not checked, so any reported cell click advances. The
		/// handler removes itself first so that it runs once, then arms the build panel to point at
		/// the salt catapult.
		/// </summary>
		void OnFirstCellClick(CellView cellView)
		{	
			levelGuiManager.LevelView.OnCellClick -= OnFirstCellClick;	

			saltCatapult = levelGuiManager.BuildPanel.buildItemList.FirstOrDefault(f => f.Data.Id == TowerTypeData.SALT_CATAPULT[0]);

			// If the catapult is not in the build list, the stage ends here with the overlay still
			// shown. saltCatapult then stays null, which also keeps WaitEnemyCrtn waiting.
			if(saltCatapult == null)
			{
				return;
			}

			tutorialManager.SetCollidersEnabled(false);

			// Added with +=, so every later opening of the build panel runs this again as well.
			levelGuiManager.BuildPanel.OnOpen += delegate() {

				tutorialManager.HightlightUIObject(saltCatapult.gameObject);
				tutorialManager.ShowSelect(saltCatapult.gameObject.transform.position, 1, -10000, false, true);

				saltCatapult.OnClick += delegate () {	
					// Build items live for the whole level, so the handler removes itself.
					saltCatapult.OnClick = null;

					tutorialManager.SetCollidersEnabled(false);
					tutorialManager.EnableUIButton( levelGuiManager.ConfirmBuildPanel.YesBtn.gameObject );

					// The confirm panel's setup goes through InvokeAfterWaitFrame with a count of
					// 1 before its buttons are tinted and pointed at.
					levelGuiManager.InvokeAfterWaitFrame(delegate() {

						SetObjsColor(Color.grey, levelGuiManager.ConfirmBuildPanel.NoBtn.gameObject);
						tutorialManager.ShowSelect(
							levelGuiManager.ConfirmBuildPanel.YesBtn.transform.position,
							smallBtnSwfEffectScale,
							-10000,
							false,
							true
						);	
						tutorialManager.SetUIObjectOnTopOfSwf(levelGuiManager.ConfirmBuildPanel.YesBtn.gameObject);
						tutorialManager.SetUIObjectOnTopOfSwf(levelGuiManager.ConfirmBuildPanel.BuyCurrencyPanel.panelObject);
	
						Debug.LogFormat("levelGuiManager.ConfirmBuildPanel.YesBtn.onClick.AddListener 1");
						// Pressing Yes hands over to stage two, which starts the next time the
						// buff panel opens.
						levelGuiManager.ConfirmBuildPanel.YesBtn.onClick.AddListener(delegate () {

							Debug.LogFormat("levelGuiManager.ConfirmBuildPanel.YesBtn.onClick.AddListener 2");

							SetObjsColor(Color.white, levelGuiManager.ConfirmBuildPanel.NoBtn.gameObject);

							// Null-checked because Break may have run. The overlay is hidden
							// rather than stopped, and is then replaced when the buff panel opens.
							if(tutorialManager != null) {
								tutorialManager.Hide();
								tutorialManager.SetCollidersEnabled(false);
							}

							levelGuiManager.BuffPanel.OnOpen += delegate() {
								Debug.LogFormat("levelGuiManager.ConfirmBuildPanel.YesBtn.onClick.AddListener 3");
								tutorialManager = Panel.Show(levelGuiManager, secondCellObj, true, cellHighlightScale);							
								tutorialManager.ShowSelect(secondCellObj.transform.position, 1);
								levelGuiManager.LevelView.OnCellClick += OnSecondCellClick;
							};

							LogStep();
						});	
					}, 1);		

					LogStep();
				};
			};

			LogStep();
		}

		/// <summary>
		/// Stage two repeats stage one with the holy post. Its item is looked up each time the
		/// build panel opens rather than stored in advance.
		/// </summary>
		void OnSecondCellClick(CellView cellView)
		{
			Debug.LogFormat("levelGuiManager.ConfirmBuildPanel.YesBtn.onClick.AddListener 4");

			levelGuiManager.LevelView.OnCellClick -= OnSecondCellClick;	
			tutorialManager.SetCollidersEnabled(false);

			levelGuiManager.BuildPanel.OnOpen += delegate() {

				Debug.LogFormat("levelGuiManager.ConfirmBuildPanel.YesBtn.onClick.AddListener 5");

				holyPost = levelGuiManager.BuildPanel.buildItemList.FirstOrDefault(f => f.Data.Id == TowerTypeData.HOLY_POST_SECOND[0]);

				tutorialManager.HightlightUIObject(holyPost.gameObject);
				tutorialManager.ShowSelect(holyPost.transform.position, 1, -10000, false, true);

				holyPost.OnClick += delegate() {
					holyPost.OnClick = null;
					Debug.LogFormat("levelGuiManager.ConfirmBuildPanel.YesBtn.onClick.AddListener 6");

					tutorialManager.SetCollidersEnabled(false);
					tutorialManager.EnableUIButton( levelGuiManager.ConfirmBuildPanel.YesBtn.gameObject );

					levelGuiManager.InvokeAfterWaitFrame(delegate() {

						tutorialManager.ShowSelect(
							levelGuiManager.ConfirmBuildPanel.YesBtn.transform.position,
							smallBtnSwfEffectScale,
							-10000,
							false,
							true
						);	

						tutorialManager.SetUIObjectOnTopOfSwf(levelGuiManager.ConfirmBuildPanel.YesBtn.gameObject);
						tutorialManager.SetUIObjectOnTopOfSwf(levelGuiManager.ConfirmBuildPanel.BuyCurrencyPanel.panelObject);


						SetObjsColor(Color.grey, levelGuiManager.ConfirmBuildPanel.NoBtn.gameObject);
						levelGuiManager.ConfirmBuildPanel.YesBtn.onClick.AddListener(delegate () {				

							SetObjsColor(Color.white, levelGuiManager.ConfirmBuildPanel.NoBtn.gameObject);

							// The overlay is replaced by one around the next-wave button, at scale
							// 1 rather than cellHighlightScale.
							tutorialManager = Panel.Show(levelGuiManager, nextWaveBtn.Unrotated.gameObject, true, 1);							
							tutorialManager.ShowSelect(
								nextWaveBtn.Unrotated.transform.position, 
								smallBtnSwfEffectScale,
								-10000,
								false,
								true
							);
							tutorialManager.SetUIObjectOnTopOfSwf(nextWaveBtn.gameObject);

							// Stored so that both OnNextBtnClick and Break can remove the same
							// delegate.
							onNextBtnClick = OnNextBtnClick;
							nextWaveBtn.Button.onClick.AddListener(onNextBtnClick);

							LogStep();
						});	
					}, 1);	

					LogStep();
				};
			};

			LogStep();
		}

		/// <summary>
		/// Last step of the main chain. It removes its own listener so it runs once, and hides the
		/// overlay without stopping it.
		/// </summary>
		void OnNextBtnClick()
		{
			nextWaveBtn.Button.onClick.RemoveListener(onNextBtnClick);

			if(tutorialManager != null) {
				tutorialManager.Hide();
			}

			LogStep();
		}

		/// <summary>
		/// Polls once per frame until an enemy whose data id is 2 has lived longer than
		/// enemyWaitTime in level local time and the catapult item is known, then acts once and
		/// ends. For example, an enemy born at LocalTime 100 passes the check once LocalTime
		/// exceeds 360.
		/// </summary>
		IEnumerator WaitEnemyCrtn()
		{
			while(true) {


				var enemy = levelGuiManager.LevelView.Layers.enemy.ItemDic.Values.FirstOrDefault(f => f.Model.Data.id == 2);
				if(enemy != null && saltCatapult != null && levelGuiManager.LevelView.LocalTime - enemy.Model.BirthTime > enemyWaitTime)
				{

					// saltCatapult is set in OnFirstCellClick; the check above waits until the
					// first stage has run.
					if(levelGuiManager.LevelView.Model.inventory.HasPrice(
						levelGuiManager.LevelView.LocalTime, 
						saltCatapult.Data.price[0].ResourceList))
					{
						// If the catapult's price can be paid, a dialog leads into stage three;
						// otherwise the tutorial ends at once through OnFinish.
						dialogPanel = levelGuiManager.ShowDialogPanel(dialogIds[1], true);
						dialogPanel.OnClose += delegate () {	

							// Unlike the first two cells, this overlay gets no ShowSelect pointer.
							tutorialManager = Panel.Show(levelGuiManager, thirdCellObj, true, cellHighlightScale);
							levelGuiManager.LevelView.OnCellClick += OnThirdCellClick;
						};

					}else{

						OnFinish();

					}
					// Both branches end the loop, so the check fires at most once.
					break;
				}

				yield return new WaitForEndOfFrame();
			}
		}

		/// <summary>
		/// Stage three repeats the catapult build on the third cell, and pressing its Yes ends the
		/// tutorial.
		/// </summary>
		void OnThirdCellClick(CellView cellView)
		{	
			levelGuiManager.LevelView.OnCellClick -= OnThirdCellClick;	

			if(saltCatapult == null)
			{
				return;
			}

			tutorialManager.SetCollidersEnabled(false);

			levelGuiManager.BuildPanel.OnOpen += delegate() {

				tutorialManager.HightlightUIObject(saltCatapult.gameObject);
				tutorialManager.ShowSelect(saltCatapult.gameObject.transform.position, 1, -10000, false, true);

				saltCatapult.OnClick += delegate () {
					saltCatapult.OnClick = null;

					tutorialManager.SetCollidersEnabled(false);
					tutorialManager.EnableUIButton( levelGuiManager.ConfirmBuildPanel.YesBtn.gameObject );

					levelGuiManager.InvokeAfterWaitFrame(delegate() {

						SetObjsColor(Color.grey, levelGuiManager.ConfirmBuildPanel.NoBtn.gameObject);
						tutorialManager.ShowSelect(
							levelGuiManager.ConfirmBuildPanel.YesBtn.transform.position,
							smallBtnSwfEffectScale,
							-10000,
							false,
							true
						);	
						tutorialManager.SetUIObjectOnTopOfSwf(levelGuiManager.ConfirmBuildPanel.YesBtn.gameObject);
						tutorialManager.SetUIObjectOnTopOfSwf(levelGuiManager.ConfirmBuildPanel.BuyCurrencyPanel.panelObject);

						levelGuiManager.ConfirmBuildPanel.YesBtn.onClick.AddListener(delegate () {

							SetObjsColor(Color.white, levelGuiManager.ConfirmBuildPanel.NoBtn.gameObject);
							OnFinish();
							LogStep();
						});	
					}, 1);		

					LogStep();
				};
			};
			LogStep();
		}

		/// <summary>
		/// Stops the current overlay if there is one, then sets the upgrade and sell buttons and
		/// their currency panels to white.
		/// </summary>
		void OnFinish()
		{		
			if(tutorialManager != null) {
				tutorialManager.Stop();
			}

			List<GameObject> ignoredGO = new List<GameObject>();
			ignoredGO.Add(levelGuiManager.ConfirmBuildPanel.UpgradeBtn.gameObject);
			ignoredGO.Add(levelGuiManager.ConfirmBuildPanel.SellBtn.gameObject);
			ignoredGO.Add(levelGuiManager.ConfirmBuildPanel.SellCurrencyPanel.panelObject);
			ignoredGO.Add(levelGuiManager.ConfirmBuildPanel.UpgradeCurrencyPanel.panelObject);

			SetObjsColor(Color.white, ignoredGO.ToArray());
		}	

		/// <summary>
		/// Tints every Image and Text under each object, skipping elements whose alpha is zero so
		/// hidden graphics stay hidden. For example, an image at alpha 0 is left alone, while one
		/// at alpha 0.4 becomes opaque white, since Color.white has alpha 1.
		/// </summary>
		void SetObjsColor(Color color, params GameObject[] objs)
		{
			foreach(var obj in objs)
			{
				foreach(var elem in obj.GetComponentsInChildren<Image>())
				{
					if(elem.color.a > 0)
					{
						elem.color = color;
					}
				}

				foreach(var elem in obj.GetComponentsInChildren<Text>())
				{
					if(elem.color.a > 0)
					{
						elem.color = color;
					}
				}	
			}
		}
	}
}
