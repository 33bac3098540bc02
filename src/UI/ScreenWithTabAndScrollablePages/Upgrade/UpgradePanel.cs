/*
 * Shows the detail panel for one upgrade (a tower or a buff) in one of three views: already
 * upgraded, ready to start with its price and duration, or in progress with a countdown, a
 * progress bar and a hard-currency cost to finish. Load builds data through CreateData, stops any
 * earlier countdown, chains achievement notifications, and then fills stats, progress view and
 * ability buttons, in that order. Starting or finishing an upgrade goes through ReloadTab: it
 * stops the countdown, animates the bar to full and then reopens the tab at the next grade or the
 * same id. The data, tab and countdown handle fields are shared by all of these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PFExtensions;
using Garmerel.Uniswf;
using UI.Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ScreenWithTabAndScrollablePages.Upgrade
{
	public abstract class UpgradePanel : BasePanel
	{
		/// <summary>
		/// Raised after each progress-bar fill animation, right after that animation's own
		/// callback.
		/// </summary>
		public Action OnProgressBarFinish;
		/// <summary>
		/// Receives the hard-currency count computed on each countdown tick, which is zero while
		/// the upgrade tutorial is active.
		/// </summary>
		public Action<int> OnProgressBarTick;
		

		[SerializeField]
		private PanelHeader title;

		[SerializeField]
		private Image[] icon;
		[SerializeField]
		private GameObject upgradeView;
		[SerializeField]
		private GameObject compltetUpgradeView;
		[SerializeField]
		private GameObject upgradedView;

		[SerializeField]
		private Text level;
		[SerializeField]
		private Text attackSpeed;
		[SerializeField]
		private Text damage;
		[SerializeField]
		private Text slowdown;
		[SerializeField]
		private Text range;

		[SerializeField]
		private Text upgradeCurrency;
		[SerializeField]
		private CurrencyIconLoader upgradeCurrencyIcon;
		[SerializeField]
		Image fragmentIcon;
		[SerializeField]
		Text upgradeFragment;
		[SerializeField]
		private Text upgradeTime;
		[SerializeField]
		private Button upgradeBtn;

		[SerializeField]
		private Text completeCurrency;
		[SerializeField]
		private CurrencyIconLoader completeCurrencyIcon;
		[SerializeField]
		private Text completeTimeLeft;
		[SerializeField]
		private Image completeTimeLeftProgressBar;
		[SerializeField]
		private Button completeBtn;

		[SerializeField]
		GameObject effect3d;
		[SerializeField]
		SimpleUIAnimator swfAnimator;
		[SerializeField]
		Animator iconAnimator;

		[SerializeField]
		private RectTransform specialRect;
		[SerializeField]
		private List<Button> abilityBtnList;
		
		protected UpgradeData data;
		private BaseTab tab;

		/// <summary>
		/// Null unless the manager's current tutorial scenario is an UpgradeSceneScenario. The
		/// countdown uses this to zero the finishing cost.
		/// </summary>
		private UpgradeSceneScenario Tutorial { get { return tab.Manager.TutorialScenarios as UpgradeSceneScenario; } }
		/// <summary>
		/// Holds the running countdown so that Load and ReloadTab can stop it before another one
		/// starts.
		/// </summary>
		IEnumerator setLeftedTimeCrtn;

		protected abstract UpgradeData CreateData(int id);
		protected abstract List<int> GetCompleteUpgradeList();
		/// <summary>
		/// False only for salt catapult, organ and light towers. LoadDataAbility then hides ability
		/// buttons for those towers when they have at most one ability.
		/// </summary>
		bool TowerWithSpecial
		{
			get
			{
				if (TowerTypeData.SALT_CATAPULT.Contains(this.data.id))
					return false;
				if (TowerTypeData.ORGAN.Contains(this.data.id))
					return false;
				if (TowerTypeData.LIGHT.Contains(this.data.id))
					return false;

				return true;
			}
		}

		public Button UpgradeBtn
		{
			get { return this.upgradeBtn; }
		}
		public Button CompleteBtn
		{
			get { return this.completeBtn; }
		}

		public CompleteUpgradePanel CompleteUpgradePanel { get; set; }

		private void Start()
		{
			List<MeshRenderer> meshRenderList = effect3d.GetComponentsInChildren<MeshRenderer>().ToList();
			foreach (var mr in meshRenderList)
			{
				// Moves the 3D effect's mesh renderers into the UI sorting layer at order 6 so
				// they sort together with the canvas.
				mr.sortingLayerName = "UI";
				mr.sortingOrder = 6;
			}
		}

		private void OnDisable()
		{
			// Stops the countdown and any running progress-bar animation when the panel is hidden.
			StopAllCoroutines();
		}

		public override void Load(int dataId, BaseTab tab)
		{
			this.tab = tab;
			this.data = CreateData(dataId);

			// Stops the previous countdown first. Otherwise a countdown for the old data would
			// keep writing into the shared texts.
			if (setLeftedTimeCrtn != null)
				StopCoroutine(setLeftedTimeCrtn);

			var player = Main.Instance.player;
			TryShowNotification(player.CheckUpgradeAchieve());

			// Resets the rows that LoadDataStats may toggle. Without this, a bell tower's hidden
			// damage row or a shown slowdown row would carry over to the next upgrade.
			slowdown.transform.parent.gameObject.SetActive(false);
			damage.transform.parent.gameObject.SetActive(true);

			// The order matters: LoadDataAbility counts the rows that the two calls before it
			// switched on or off.
			LoadDataStats(data);
			LoadDataProgress(data);
			LoadDataAbility(data);
		}

		private void LoadDataStats(UpgradeData data)
		{
			// With no previous grade (prevId 0 or less), the upgrade is compared with itself, so
			// every delta is zero.
			UpgradeData prevGradeData = CreateData(data.prevId > 0 ? data.prevId : data.id);

			// Upgrades already in the completed list show their own values. Otherwise the panel
			// shows the previous grade's values with the gain from this upgrade.
			if (GetCompleteUpgradeList().Contains(data.id))
			{
				attackSpeed.text = string.Format("{0}", data.BulletSpeed / 10.0f);
				damage.text = string.Format("{0}", data.Damage);
				level.text = string.Format("{0}", data.grade);

				if (data.towerData != null)
				{
					// Bell and burp towers show a slowdown row, and bell towers also hide the
					// damage row.
					if (TowerTypeData.BELL.Contains(data.id) || TowerTypeData.BURP.Contains(data.id))
					{
						if (TowerTypeData.BELL.Contains(data.id))
							damage.transform.parent.gameObject.SetActive(false);

						slowdown.transform.parent.gameObject.SetActive(true);
						slowdown.text = string.Format("{0}", data.Slowdown);
					}
				}

				title.Load(data.title);
				foreach (var i in icon)
				{
					i.sprite = data.previewSprite;
					i.SetNativeSize();
				}
				Debug.LogFormat("range {0} far: {1} middle: {2}", data.Range, ControlData.instance.towerFarRange, ControlData.instance.towerMiddleRange);
                // Range is shown as a label, not a number: above the far threshold gives far,
                // above the middle threshold gives middle, and anything else gives small. With
                // thresholds 300 and 150, a range of 200 gets the middle label.
                string rangeString = data.Range > ControlData.instance.towerFarRange ? LocaleData.instance.towerFarRange :
                    (data.Range > ControlData.instance.towerMiddleRange ? LocaleData.instance.towerMiddleRange : LocaleData.instance.towerSmallRange);
				range.text = string.Format("{0}", rangeString);
			}

			else
			{
				// Bullet speed is shown divided by 10. For example, a previous value of 20 and a
				// new value of 25 show as 2 (+0.5).
				float attackSpeedDelta = (data.BulletSpeed - prevGradeData.BulletSpeed) / 10.0f;
				// A non-negative delta gets an explicit plus sign, so zero shows as +0. A negative
				// delta keeps its own minus sign.
				attackSpeed.text = string.Format("{0}<color=#1F8611FF> ({1})</color>", prevGradeData.BulletSpeed / 10.0f, attackSpeedDelta >= 0 ? "+" + attackSpeedDelta : attackSpeedDelta.ToString());
				float damageDelta = data.Damage - prevGradeData.Damage;
				damage.text = string.Format("{0}<color=#1F8611FF> ({1})</color>", prevGradeData.Damage, damageDelta >= 0 ? "+" + damageDelta : damageDelta.ToString());
				level.text = string.Format("{0}<color=#1F8611FF> ({1})</color>", prevGradeData.grade, "+1");

				if (data.towerData != null)
				{
					if (TowerTypeData.BELL.Contains(data.id) || TowerTypeData.BURP.Contains(data.id))
					{
						if (TowerTypeData.BELL.Contains(data.id))
							damage.transform.parent.gameObject.SetActive(false);

						slowdown.transform.parent.gameObject.SetActive(true);
						float slowdownDelta = data.Slowdown - prevGradeData.Slowdown;
						slowdown.text = string.Format("{0}<color=#1F8611FF> ({1})</color>", prevGradeData.Slowdown, slowdownDelta >= 0 ? "+" + slowdownDelta : slowdownDelta.ToString());
					}
				}

				// Title, icons and range all come from the previous grade, matching the base
				// values in the stat rows.
				title.Load(prevGradeData.title);
				foreach (var i in icon)
				{
					i.sprite = prevGradeData.previewSprite;
					i.SetNativeSize();
				}
				string rangeString = prevGradeData.Range > ControlData.instance.towerFarRange ? LocaleData.instance.towerFarRange :
					(prevGradeData.Range > ControlData.instance.towerMiddleRange ? LocaleData.instance.towerMiddleRange : LocaleData.instance.towerSmallRange);
				range.text = string.Format("{0}", rangeString);
			}
		}

		private void LoadDataAbility(UpgradeData upgrade)
		{
			// Returns before any button is touched when the panel has no ability buttons.
			if (abilityBtnList.Count <= 0)
			{
				return;
			}

			foreach (var b in abilityBtnList)
			{
				b.gameObject.SetActive(false);
			}

			TowerTypeData towerData;
			// Upgrades without a tower type entry, such as buffs, end here with every button
			// hidden.
			if (!TowerTypeData.itemDic.TryGetValue(upgrade.id, out towerData))
			{
				return;
			}

			if (towerData.abilityList.Count <= 1 && !TowerWithSpecial)
			{
				return;
			}

			// Early returns above skip the resize below, so specialRect keeps whatever height it
			// had before.
			int buttonIndex = 0;
			List<Sprite> iconSpriteList = new List<Sprite>();
			foreach (var ability in towerData.abilityList)
			{
				if (buttonIndex >= abilityBtnList.Count)
				{
					break;
				}

				// Abilities are grouped by the icon of their first modificator. A second ability
				// with the same icon is skipped and does not use up a button.
				Sprite sp = SpecialIconLoader.GetSprite(ability.modificatorList[0].id);
				if (iconSpriteList.Contains(sp))
				{
					continue;
				}
				iconSpriteList.Add(sp);

				Button abilityBtn = abilityBtnList[buttonIndex];
				buttonIndex++;
				
				abilityBtn.gameObject.SetActive(true);
				abilityBtn.transform.GetChild(0).GetComponent<Image>().sprite = sp;
				abilityBtn.onClick.RemoveAllListeners();
				// Copied into a local so each button's listener keeps its own ability.
				AbilityData abilityData = ability;
				abilityBtn.onClick.AddListener(() =>
				{
					this.tab.Manager.OpenPopup<PopupManager>("GUI/AbilityPopup",
						true,
						true)
						.Load(
						abilityBtn.transform,
						abilityData);
				});

			}

			// isActiveAndEnabled is false when a row's parent is switched off, so this counts the
			// rows hidden by LoadDataStats and LoadDataProgress.
			int invisibleRowCount = (level.isActiveAndEnabled ? 0 : 1)
									+ (attackSpeed.isActiveAndEnabled ? 0 : 1)
									+ (damage.isActiveAndEnabled ? 0 : 1)
									+ (slowdown.isActiveAndEnabled ? 0 : 1)
									+ (range.isActiveAndEnabled ? 0 : 1)
				;
			// Each hidden row adds 56 plus a 10 gap. Two hidden rows give 120 + 112 + 10 = 242,
			// one gives 176, and none gives 110.
			float newHeight = 120 + 56 * invisibleRowCount + 10 * (invisibleRowCount - 1);
			specialRect.sizeDelta = new Vector2(specialRect.sizeDelta.x, newHeight);
		}

		private void LoadDataProgress(UpgradeData data)
		{
            var player = Main.Instance.player;

			if (data.towerData != null)
			{
				// The range row is hidden for both holy post tower types. Without tower data, it
				// keeps its previous state.
				range.transform.parent.gameObject.SetActive(!TowerTypeData.HOLY_POST_FIRST.Contains(data.id) && !TowerTypeData.HOLY_POST_SECOND.Contains(data.id));
			}
			
			if (GetCompleteUpgradeList().Contains(data.id))
			{
				compltetUpgradeView.SetActive(false);
				upgradeView.SetActive(false);
				upgradedView.SetActive(true);

			}
			else if (data.IsUpgradeComplete)
			{
				compltetUpgradeView.SetActive(false);
				upgradeView.SetActive(true);
				upgradedView.SetActive(false);

				upgradeCurrencyIcon.ShowFirst(data.technologyPrice, upgradeCurrency);
				if (data.technologyPrice.Fragment.Any())
				{
					IResourceItem resItem = data.technologyPrice.Fragment.First();
					// Shows owned/needed for the first fragment of the price, with the owned count
					// in green. A fragment not yet in the dictionary counts as 0.
					upgradeFragment.text = string.Format("<color=#1F8611FF>{0}</color>/{1}",
						player.Model.fragmentDict.ContainsKey(resItem.TypeId) ? player.Model.fragmentDict[resItem.TypeId] : 0, resItem.Quantity);
					upgradeFragment.gameObject.SetActive(true);
					fragmentIcon.gameObject.SetActive(true);
					fragmentIcon.sprite = FragmentIconLoader.GetSprite(resItem.TypeId);
					fragmentIcon.SetNativeSize();
				}
				else
				{
					upgradeFragment.gameObject.SetActive(false);
					fragmentIcon.gameObject.SetActive(false);
				}


				// technologyTime is a duration in seconds, shown with days folded into hours like
				// the countdown.
				var timeSpan = data.technologyTime.GetUtcDateTime().Subtract(PFExtensions.PFExtension.UNIX_EPOCH);
				upgradeTime.text = string.Format(LocaleData.instance.commonHourMinSecFormat
					, timeSpan.Days * 24 + timeSpan.Hours
					, timeSpan.Minutes
					, timeSpan.Seconds);

				// Clears the listeners first so repeated Loads do not stack handlers.
				upgradeBtn.onClick.RemoveAllListeners();
				upgradeBtn.onClick.AddListener(() =>
				{
                    int now = PFExtensions.PFExtension.GetTimestamp();
					{
						// When IsUpgradeProgress for the current timestamp is above zero, dialog
						// 109 is shown and nothing else happens.
						if (Main.Instance.player.Model.IsUpgradeProgress(now) > 0)
						{
							tab.Manager.ShowDialogPanel(109,
								true,
								false,
								false,
								false
							);
							return;
						}
					}
					
					bool hasPrice = player.Model.HasPrice(data.technologyPrice.ResourceList);
					if (!hasPrice)
					{
						this.tab.OpenAlert(data);
						return;
					}

					// If neither tower data nor buff data is set, unlocked stays false and the
					// click does nothing.
					bool unlocked = false;
					if (data.towerData != null)
					{
						unlocked = player.Unlock(data.towerData);
					}
					else if (data.buffData != null)
					{
	                    unlocked = player.Unlock(data.buffData);
					}

					if (!unlocked)
					{
						return;
					}

					// A successful unlock reloads the tab through the bar animation and then
					// refreshes the manager's view.
					ReloadTab();
					tab.Manager.UpdateView();
				});
			}
			else
			{
				compltetUpgradeView.SetActive(true);
				upgradeView.SetActive(false);
				upgradedView.SetActive(false);

				// Kept in the field so ReloadTab or the next Load can stop it.
				setLeftedTimeCrtn = SetLeftedTimeCrtn();
				StartCoroutine(setLeftedTimeCrtn);
				
				completeBtn.onClick.RemoveAllListeners();
				completeBtn.onClick.AddListener(() =>
				{
					CompleteUpgradePanel = tab.Manager.OpenPanel<CompleteUpgradePanel>("GUI/CompleteUpgradePanel", true, true, true, true);
					// Passes the currency text last written by the countdown, so the completion
					// panel gets the cost shown at the moment of the click.
					CompleteUpgradePanel.Load(data, tab.Manager, completeCurrency.text,
						() =>
						{
							this.ReloadTab();
							tab.Manager.UpdateView();
							
							// After a paid completion, every achievement in the complete-timer
							// group is incremented once.
							foreach (int achieveID in AchievementData.GetAchievementIDByGroup(AchievementData.COMPLETE_TIMER_GROUP_ID))
							{
								Main.Instance.player.IncAchieve(achieveID);
							}
						});
				});
			}
		}

		private void ReloadTab()
		{
			if (setLeftedTimeCrtn != null)
				StopCoroutine(setLeftedTimeCrtn);

			// Moves to the next grade only when this upgrade is complete and a next grade exists.
			// Otherwise the tab reopens at the same id to redraw the current state.
			if (data.IsUpgradeComplete && data.nextGradeId > 0)
			{
				// The complete button stays disabled until the fill animation finishes, which
				// stops double presses during the transition.
				this.completeBtn.enabled = false;
				StartCoroutine(AnimateProgressBarCrtn(() =>
				{
					this.completeBtn.enabled = true;
					tab.Open(data.nextGradeId);
					AnimateUpgradeEffect();
					((UpgradeItem)this.tab.SelectedItem).AnimateUpgradeEffect();
				}));
			}
			else
			{
				this.completeBtn.enabled = false;
				StartCoroutine(AnimateProgressBarCrtn(() =>
				{
					this.completeBtn.enabled = true;
					tab.Open(data.id);
				}));
			}
		}

		private void AnimateUpgradeEffect()
		{
			effect3d.SetActive(true);
			swfAnimator.Play(UnitAnimator.State.attack, false, true);
			iconAnimator.SetTrigger("Animate");
			
			// Hands StopUpgradeEffect to Invoke with a 0.75 delay, so the 3D effect is hidden
			// again shortly after it starts.
			this.Invoke(0.75f, StopUpgradeEffect);
		}

		public void StopUpgradeEffect()
		{
			effect3d.SetActive(false);
		}

		private IEnumerator SetLeftedTimeCrtn()
		{
			while (true)
			{
				// Remaining and full durations are read again on every tick, so a change to data
				// shows within a second.
				int fullTimestamp = data.technologyTime;
				int leftedTimestamp = data.LeftedTimeUpgradeComplete;
				var leftedTime = leftedTimestamp.GetUtcDateTime().Subtract(PFExtensions.PFExtension.UNIX_EPOCH);

				completeTimeLeft.text = string.Format(LocaleData.instance.commonHourMinSecFormat
					, leftedTime.Days * 24 + leftedTime.Hours
					, leftedTime.Minutes
					, leftedTime.Seconds);
				// The bar fills as time runs down. With 3600 full and 900 left, fillAmount is 1 −
				// 0.25 = 0.75.
				completeTimeLeftProgressBar.fillAmount = 1.0f - (float)leftedTimestamp / (float)fullTimestamp;

				int hardCount = data.GetCompleteUpgradeHardCount(leftedTimestamp);
				// During the upgrade tutorial, finishing early is shown as free.
				if(Tutorial != null)
					hardCount = 0;
				completeCurrencyIcon.Show(2, hardCount.ToString(), completeCurrency);
				if (OnProgressBarTick != null)
					OnProgressBarTick(hardCount);

				// At zero it hands over to ReloadTab, which first stops the coroutine stored in
				// setLeftedTimeCrtn.
				if (leftedTimestamp <= 0)
					ReloadTab();

				yield return new WaitForSeconds(1);
			}
		}

		private IEnumerator AnimateProgressBarCrtn(Action onFinish)
		{
			while (true)
			{
				yield return new WaitForEndOfFrame();

				// Fill grows by frame time, so an empty bar reaches full in about one second, and
				// a bar at 0.75 in about 0.25 seconds.
				this.completeTimeLeftProgressBar.fillAmount += Time.deltaTime;

				if (this.completeTimeLeftProgressBar.fillAmount >= 1)
				{
					// onFinish runs before OnProgressBarFinish, and both run exactly once before
					// the loop ends.
					if (onFinish != null)
						onFinish();
					if (OnProgressBarFinish != null)
						OnProgressBarFinish();
					break;
				}
			}
			yield break;
		}

		/// <summary>
		/// Shows the achievement notifications one at a time. Each notification's OnClose opens the
		/// next one, so [5, 8] shows 5, then 8 when 5 closes, and then stops at index 2. An empty
		/// list shows nothing.
		/// </summary>
		private void TryShowNotification(List<int> achieveList, int index = 0)
		{
			if (index > achieveList.Count - 1)
			{
				return;
			}

			int nextIndex = index + 1;
			var panel = tab.Manager.ShowNotification(achieveList[index]);
			panel.OnClose += () => TryShowNotification(achieveList, nextIndex);

			return;
		}
	}
}
