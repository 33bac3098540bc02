/*
 * Fills a tower upgrade screen for one tower level: stat rows for three stages with the change the
 * next level would bring, the next level's price in currency and fragments, ability icons and an
 * info button. Load stores the manager and the TowerTypeData, queues achievement notifications,
 * then runs LoadDataStats, LoadDataProgress and LoadDataAbility on that data. The upgrade button's
 * handler checks the price, unlocks the next level, plays a short effect and calls Load again with
 * the new id. Because of that, each button listener set here is removed before it is added again.
 * Start sorts and hides the 3D effect.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

using Garmerel.Uniswf;

namespace UI
{
    public class UpdateGUIPanel : MonoBehaviour
    {
        public System.Action OnProgressBarFinish;
        public System.Action<int> OnProgressBarTick;
		
		[SerializeField] private PanelHeader title;
		/// <summary>
		/// Every image here gets the same tower preview sprite at native size.
		/// </summary>
		[SerializeField] private Image[] icon;

        [SerializeField] private GameObject updateView;
        [SerializeField] private GameObject updatedView;

        [SerializeField] private Transform attributesParent;
		/// <summary>
		/// Rows whose backgrounds alternate at the end of LoadDataStats.
		/// </summary>
		[SerializeField] private List<UpdateGUIAttributePanel> attributesList;
        [SerializeField] private UpdateGUIAttributePanel attackSpeed;
        [SerializeField] private UpdateGUIAttributePanel damage;
        [SerializeField] private UpdateGUIAttributePanel range;
        [SerializeField] private UpdateGUIAttributePanel slowdown;
        [SerializeField] private UpdateGUIAttributePanel price;
        [SerializeField] private Text updateCurrency;
        [SerializeField] private CurrencyIconLoader updateCurrencyIcon;
        [SerializeField] private Text updateFragment;
        [SerializeField] private Image updateFragmentIcon;

        [SerializeField] private Button updateBtn;

        [SerializeField] private GameObject effect3d;
        [SerializeField] private SimpleUIAnimator swfAnimator;
        [SerializeField] private Animator iconAnimator;

        [SerializeField] private List<Button> abilityBtnList;
        [SerializeField] private Button infoBtn;

        public Button UpdateBtn { get { return updateBtn; } }
        public CompleteUpgradePanel CompleteUpgradePanel { get; set; }

		public Transform AttributesObjectForTutor { get { return damage.transform; } }
		/// <summary>
		/// Null when the manager's scenario is not an UpgradeSceneScenario, since the cast uses as.
		/// </summary>
		private UI.Tutorial.UpgradeSceneScenario Tutorial { get { return manager.TutorialScenarios as UI.Tutorial.UpgradeSceneScenario; } }

		public TowerTypeData data;
		private UpdateGUIManager manager;

        /// <summary>
        /// Colors for the player's fragment count: green when it covers the price, red otherwise.
        /// </summary>
        private string redHex = "#B62C11FF";
        private string greenHex = "#2E9900FF";

		/// <summary>
		/// False for tower ids listed in SALT_CATAPULT, ORGAN or LIGHT; LoadDataAbility then shows
		/// no buttons for such a tower with at most one ability. It checks data.Id, while the
		/// slowdown, damage and range rules in LoadDataStats check rootTypeId.
		/// </summary>
		private bool TowerWithSpecial
		{
			get
			{
                if (TowerTypeData.SALT_CATAPULT.Contains(data.Id)) return false;
                if (TowerTypeData.ORGAN.Contains(data.Id)) return false;
                if (TowerTypeData.LIGHT.Contains(data.Id)) return false;
				return true;
			}
		}

        private void Start()
        {
            // The 3D effect's meshes are moved to the UI sorting layer at order 6 so they sort
            // with the interface. The effect is then hidden until an upgrade plays it.
            foreach(var mr in effect3d.GetComponentsInChildren<MeshRenderer>())
            {
                mr.sortingLayerName = "UI";
                mr.sortingOrder = 6;
            }

            StopUpgradeEffect();
        }

        public void Load(int dataId, UpdateGUIManager manager)
        {
            this.manager = manager;
            // The indexer throws KeyNotFoundException for an id missing from itemDic.
            this.data = TowerTypeData.itemDic[dataId];
            var player = Main.Instance.player;

			// Notifications are queued before the views are filled; TryShowNotification shows them
			// one after another.
			var achieveList = player.CheckUpgradeAchieve();
			TryShowNotification(achieveList);

			LoadDataStats(data);
            LoadDataProgress(data);
            LoadDataAbility(data);

            // Old listeners are cleared first, since Load runs again on this instance after each
            // upgrade.
            infoBtn.onClick.RemoveAllListeners();
            infoBtn.onClick.AddListener(() =>
            {
                // Clicks are ignored while the manager reports IteractionLocked.
                if (manager.IteractionLocked) return;
                manager.OpenTowerInfoPanel(data, false, false);
            });
        }

        /// <summary>
        /// Builds three strings per stat, one for each stage, from the first ability of this level,
        /// and appends to each the change the next level would bring.
        /// </summary>
        private void LoadDataStats(TowerTypeData data)
        {
            //this level
            int damage1 = data.abilityList[0].Damage;
            int range1 = data.abilityList[0].Range;
            // Cooldown is divided by 10 for display, so a stored 15 shows as 1.5. Stages 2 and 3
            // scale damage by GetDamageMod and round it, add GetRangeAdd to range, and scale
            // cooldown by GetCooldownMod; damage 10 with a mod of 1.5 gives 15.
            float cooldown1 = data.abilityList[0].Cooldown / 10f;
            int damage1x2 = Mathf.RoundToInt(data.abilityList[0].Damage * data.stageData.GetDamageMod(2));
            int range1x2 = data.abilityList[0].Range + data.stageData.GetRangeAdd(2);
            float cooldown1x2 = data.abilityList[0].Cooldown * data.stageData.GetCooldownMod(2) / 10f;
            int damage1x3 = Mathf.RoundToInt(data.abilityList[0].Damage * data.stageData.GetDamageMod(3));
            int range1x3 = data.abilityList[0].Range + data.stageData.GetRangeAdd(3);
            float cooldown1x3 = data.abilityList[0].Cooldown * data.stageData.GetCooldownMod(3) / 10f;

            string damage1Str = String.Empty;
            string cooldown1Str;
            string damage1x2Str = String.Empty;
            string cooldown1x2Str;
            string damage1x3Str = String.Empty;
            string cooldown1x3Str;

            var nextLevel = data.NextLevel;
            if (nextLevel != null)
            {
                int damage2 = nextLevel.abilityList[0].Damage;
                int damage2x2 = Mathf.RoundToInt(nextLevel.abilityList[0].Damage * nextLevel.stageData.GetDamageMod(2));
                int damage2x3 = Mathf.RoundToInt(nextLevel.abilityList[0].Damage * nextLevel.stageData.GetDamageMod(3));
                float cooldown2 = nextLevel.abilityList[0].Cooldown / 10f;
                float cooldown2x2 = nextLevel.abilityList[0].Cooldown * nextLevel.stageData.GetCooldownMod(2) / 10f;
                float cooldown2x3 = nextLevel.abilityList[0].Cooldown * nextLevel.stageData.GetCooldownMod(3) / 10f;

                float cooldownDelty = cooldown2 - cooldown1;
                float cooldownDeltyx2 = cooldown2x2 - cooldown1x2;
                float cooldownDeltyx3 = cooldown2x3 - cooldown1x3;

                // A change is shown in green brackets after the value. A '+' is added only for
                // positive deltas, since negatives carry their own minus. A cooldown going from
                // 1.5 to 1.2 gives 1.5 (-0.3); a zero delta leaves just 1.5.
                cooldown1Str = (Math.Abs(cooldownDelty)>0) ? String.Format("{0:0.0}<color=#1F8611FF> ({1}{2:0.0})</color>", (cooldown1), (cooldownDelty >= 0) ? "+" : String.Empty, (cooldownDelty)) : String.Format("{0:0.0}", (cooldown1));
                cooldown1x2Str = (Math.Abs(cooldownDeltyx2) > 0) ? String.Format("{0:0.0}<color=#1F8611FF> ({1}{2:0.0})</color>", (cooldown1x2), (cooldownDeltyx2 >= 0) ? "+" : String.Empty, (cooldownDeltyx2)) : String.Format("{0:0.0}", (cooldown1x2));
                cooldown1x3Str = (Math.Abs(cooldownDeltyx3) > 0) ? String.Format("{0:0.0}<color=#1F8611FF> ({1}{2:0.0})</color>", (cooldown1x3), (cooldownDeltyx3 >= 0) ? "+" : String.Empty, (cooldownDeltyx3)) : String.Format("{0:0.0}", (cooldown1x3));

                int damageDelty = damage2 - damage1;
                int damageDeltyx2 = damage2x2 - damage1x2;
                int damageDeltyx3 = damage2x3 - damage1x3;

                // Spawning towers show the spawned soldier's damage instead of the tower's,
                // followed by x and this level's spawn count. A soldier id missing from
                // SoldierTypeDic keeps the tower's own damage. The deltas are recomputed after the
                // swap.
                if (data.abilityList[0].CanSpawn)
                {
                    var spawnTypeId = data.abilityList[0].SpawnId;
                    SoldierTypeData spawnType;
                    if (SoldierTypeData.SoldierTypeDic.TryGetValue(spawnTypeId, out spawnType))
                    {
                        damage1 = spawnType.abilityList[0].Damage;
                        damage1x2 = Mathf.RoundToInt(spawnType.abilityList[0].Damage * data.stageData.GetDamageMod(2));
                        damage1x3 = Mathf.RoundToInt(spawnType.abilityList[0].Damage * data.stageData.GetDamageMod(3));
                    }

                    var nextSpawnTypeId = nextLevel.abilityList[0].SpawnId;
                    SoldierTypeData nextSpawnType;
                    if (SoldierTypeData.SoldierTypeDic.TryGetValue(nextSpawnTypeId, out nextSpawnType))
                    {
                        damage2 = nextSpawnType.abilityList[0].Damage;
                        damage2x2 = Mathf.RoundToInt(nextSpawnType.abilityList[0].Damage * nextLevel.stageData.GetDamageMod(2));
                        damage2x3 = Mathf.RoundToInt(nextSpawnType.abilityList[0].Damage * nextLevel.stageData.GetDamageMod(3));
                    }

                    damageDelty = damage2 - damage1;
                    damageDeltyx2 = damage2x2 - damage1x2;
                    damageDeltyx3 = damage2x3 - damage1x3;

                    // The x count in the bracket is also this level's SpawnCount, so 20 x3 going
                    // to 25 shows 20 x3 (+5 x3).
                    damage1Str = (Math.Abs(damageDelty)>0) ? string.Format("{0} x{1}<color=#1F8611FF> ({2}{3} x{1})</color>", damage1, data.abilityList[0].SpawnCount, (damageDelty >= 0) ? "+" : String.Empty, (damageDelty)) : damage1.ToString();
                    damage1x2Str = (Math.Abs(damageDeltyx2) > 0) ? string.Format("{0} x{1}<color=#1F8611FF> ({2}{3} x{1})</color>", damage1x2, data.abilityList[0].SpawnCount, (damageDeltyx2 >= 0) ? "+" : String.Empty, (damageDeltyx2)) : damage1x2.ToString();
                    damage1x3Str = (Math.Abs(damageDeltyx3) > 0) ? string.Format("{0} x{1}<color=#1F8611FF> ({2}{3} x{1})</color>", damage1x3, data.abilityList[0].SpawnCount, (damageDeltyx3 >= 0) ? "+" : String.Empty, (damageDeltyx3)) : damage1x3.ToString();
                }
                else
                {
                    damage1Str = (Math.Abs(damageDelty) > 0) ? string.Format("{0}<color=#1F8611FF> ({1}{2})</color>", damage1, (damageDelty >= 0) ? "+" : String.Empty, (damageDelty)) : damage1.ToString();
                    damage1x2Str = (Math.Abs(damageDeltyx2) > 0) ? string.Format("{0}<color=#1F8611FF> ({1}{2})</color>", damage1x2, (damageDeltyx2 >= 0) ? "+" : String.Empty, (damageDeltyx2)) : damage1x2.ToString();
                    damage1x3Str = (Math.Abs(damageDeltyx3) > 0) ? string.Format("{0}<color=#1F8611FF> ({1}{2})</color>", damage1x3, (damageDeltyx3 >= 0) ? "+" : String.Empty, (damageDeltyx3)) : damage1x3.ToString();
                }
            }
            else
            {
                // At the last level there is no next level to compare with, so only plain values
                // are shown.
                cooldown1Str = String.Format("{0:0.0}", (cooldown1));
                cooldown1x2Str = String.Format("{0:0.0}", (cooldown1x2));
                cooldown1x3Str = String.Format("{0:0.0}", (cooldown1x3));

                // If the soldier type is missing here, the damage strings stay empty.
                if (data.abilityList[0].CanSpawn)
                {
                    var spawnTypeId = data.abilityList[0].SpawnId;
                    SoldierTypeData spawnType;
                    if (SoldierTypeData.SoldierTypeDic.TryGetValue(spawnTypeId, out spawnType))
                    {
                        damage1 = spawnType.abilityList[0].Damage;
                        damage1x2 = Mathf.RoundToInt(spawnType.abilityList[0].Damage * data.stageData.GetDamageMod(2));
                        damage1x3 = Mathf.RoundToInt(spawnType.abilityList[0].Damage * data.stageData.GetDamageMod(3));

                        damage1Str = String.Format("{0} x{1}", damage1, data.abilityList[0].SpawnCount);
                        damage1x2Str = String.Format("{0} x{1}", damage1x2, data.abilityList[0].SpawnCount);
                        damage1x3Str = String.Format("{0} x{1}", damage1x3, data.abilityList[0].SpawnCount);
                    }
                }
                else
                {
                    damage1Str = damage1.ToString();
                    damage1x2Str = damage1x2.ToString();
                    damage1x3Str = damage1x3.ToString();
                }
            }

            foreach (var item in icon)
            {
                item.sprite = TowerIconLoader.GetSprite(data.Id, TowerIconLoader.Type.preview);
                item.SetNativeSize();
            }

            title.Load(data.Title);
            attackSpeed.Load(new string[] { cooldown1Str, cooldown1x2Str, cooldown1x3Str });

            slowdown.transform.gameObject.SetActive(false);
            // Slowdown is shown only for BURP and BELL roots, with the same string for all three
            // stages. A BELL tower shows slowdown in place of the damage row.
            if (TowerTypeData.BURP.Contains(data.rootTypeId))
            {
                var str = String.Empty;
                if (nextLevel != null)
                {
                    var slowDelty1x1 = nextLevel.Slowdown - data.Slowdown;
                    str = (Math.Abs(slowDelty1x1) > 0) ? string.Format("{0}<color=#1F8611FF> ({1}{2})</color>", data.Slowdown, (slowDelty1x1 >= 0) ? "+" : String.Empty, (slowDelty1x1)) : data.Slowdown.ToString();
                }
                else
                {
                    str = data.Slowdown.ToString();
                }

                slowdown.Load(new string[] { str, str, str });
                slowdown.transform.gameObject.SetActive(true);
            }

            if (TowerTypeData.BELL.Contains(data.rootTypeId))
            {
                var str = String.Empty;
                if (nextLevel != null)
                {
                    var slowDelty = nextLevel.Slowdown - data.Slowdown;
                    str = (Math.Abs(slowDelty) > 0) ? string.Format("{0}<color=#1F8611FF> ({1}{2})</color>", data.Slowdown, (slowDelty >= 0) ? "+" : String.Empty, (slowDelty)) : data.Slowdown.ToString();
                }
                else
                {
                    str = data.Slowdown.ToString();
                }

                slowdown.Load(new string[] { str, str, str });
                slowdown.transform.gameObject.SetActive(true);
                damage.transform.gameObject.SetActive(false);
            }
            else
                damage.Load(new string[] { damage1Str, damage1x2Str, damage1x3Str });

            // HOLY_POST_FIRST roots hide the range row; other roots get the range strings from
            // ControlData.
            if (!TowerTypeData.HOLY_POST_FIRST.Contains(data.rootTypeId))
                range.Load(new string[] { ControlData.instance.GetTowerRangeStr(range1), ControlData.instance.GetTowerRangeStr(range1x2), ControlData.instance.GetTowerRangeStr(range1x3) });
            else
                range.transform.gameObject.SetActive(false);

            // The first stage shows its full silver price, and stages 2 and 3 show a '+' amount.
            // Each is compared with the same stage of the next level, so 100 going to 120 shows
            // 100 (+20). Both levels need at least three price entries.
            if (nextLevel != null)
            {
                int pr1 = data.price[0].Silver;
                int pr2 = nextLevel.price[0].Silver;
                int prDelty = pr2 - pr1;
                var str1 = Math.Abs(prDelty) > 0 ? string.Format("{0}<color=#A65021FF> ({1}{2})</color>", pr1, (prDelty >= 0) ? "+" : String.Empty, (prDelty)) : pr1.ToString();

                int pr1x2 = data.price[1].Silver;
                int pr2x2 = nextLevel.price[1].Silver;
                int pr2xDelty = pr2x2 - pr1x2;
                var str2 = Math.Abs(pr2xDelty) > 0 ? string.Format("+{0}<color=#A65021FF> ({1}{2})</color>", pr1x2, (pr2xDelty >= 0) ? "+" : String.Empty, (pr2xDelty)) : String.Format("+{0}", pr1x2);

                int pr1x3 = data.price[2].Silver;
                int pr2x3 = nextLevel.price[2].Silver;
                int pr3xDelty = pr2x3 - pr1x3;
                var str3 = Math.Abs(pr3xDelty) > 0 ? string.Format("+{0}<color=#A65021FF> ({1}{2})</color>", pr1x3, (pr3xDelty >= 0) ? "+" : String.Empty, (pr3xDelty)) : String.Format("+{0}", pr1x3);

                price.Load(new string[] { str1, str2, str3 });
            }
            else
            {
                price.Load(new string[] { data.price[0].Silver.ToString(), String.Format("+{0}", data.price[1].Silver), String.Format("+{0}", data.price[2].Silver) });
            }

			// Rows with active false are skipped, so backgrounds alternate true, false, true
			// across the rest only.
			var flag = true;
			foreach (var item in attributesList)
			{
				if (!item.active) continue;
				item.SetBg(flag);
				flag =! flag;
			}
		}

        /// <summary>
        /// Shows one button per distinct ability icon, up to the number of buttons, each opening an
        /// ability popup anchored to it.
        /// </summary>
        private void LoadDataAbility(TowerTypeData upgrade)
        {
            if (abilityBtnList.Count <= 0)
                return;
			
			foreach (var item in abilityBtnList)
				item.gameObject.SetActive(false);

            TowerTypeData firstData;
            // upgrade.Id is looked up again, so firstData is the itemDic entry for the same level.
            if (!TowerTypeData.itemDic.TryGetValue(upgrade.Id, out firstData))
                return;

			// TowerWithSpecial reads the data field, which Load has set to this same level before
			// calling here.
			if (firstData.abilityList.Count <= 1 && !TowerWithSpecial)
				return;

            int btnIndex = 0;
			var spriteList = new List<Sprite>();
            foreach (var a in firstData.abilityList)
            {
                if (btnIndex >= abilityBtnList.Count) break;
                // The icon comes from the first modificator of each ability, so every ability
                // needs at least one. Repeated or null icons are skipped, so two abilities with
                // the same modificator icon share one button.
                Sprite sprite = SpecialIconLoader.GetSprite(a.modificatorList[0].id);
                if (spriteList.Contains(sprite) || sprite == null)
                    continue;

				spriteList.Add(sprite);
				var abilityBtn = abilityBtnList[btnIndex];
                btnIndex++;
				
				abilityBtn.gameObject.SetActive(true);
				abilityBtn.transform.GetChild(0).GetComponent<Image>().sprite = sprite;
                abilityBtn.onClick.RemoveAllListeners();
				
				// Each handler keeps its own copies of the ability and its button.
				var ability = a;
				abilityBtn.onClick.AddListener(()=>
				{
					var popup = manager.OpenPopup<PopupManager>("GUI/AbilityPopup");
					popup.Load(abilityBtn.transform, ability, -1, false);
				});
			}
        }	

        /// <summary>
        /// At the maximum upgrade only the finished view is shown. Otherwise the next level's
        /// technology price is shown and the upgrade button is bound to buy it.
        /// </summary>
        private void LoadDataProgress(TowerTypeData data)
        {
            var player = Main.Instance.player;

            if (data.IsMaxUpgrade)
            {
                updateView.SetActive(false);
                updatedView.SetActive(true);
            }
            else
            {
                updateView.SetActive(true);
                updatedView.SetActive(false);
                TowerTypeData nextData = data.NextLevel;

                updateCurrencyIcon.ShowFirst(nextData.technologyPrice, updateCurrency);

                //update fragments
                if (nextData.technologyPrice.Fragment.Any())
                {
                    // Only the first fragment entry of the price is shown. The player's count is
                    // green when it reaches the required quantity, so holding 1500 of 2000 shows a
                    // red 1.5 and a 2, each followed by the locale's thousand mark.
                    IResourceItem fragmentItem = nextData.technologyPrice.Fragment.First();
                    bool contains = player.Model.fragmentDict.ContainsKey(fragmentItem.TypeId) && player.Model.fragmentDict[fragmentItem.TypeId] >= fragmentItem.Quantity;
                    int playerFragmentCount = player.Model.fragmentDict.ContainsKey(fragmentItem.TypeId) ? player.Model.fragmentDict[fragmentItem.TypeId] : 0;
                    int nextTechPriceFragmentCount = fragmentItem.Quantity;
                    string curFragmentCountString = FormatDigits(playerFragmentCount);
                    string priceFragmentCountString = FormatDigits(nextTechPriceFragmentCount);
                    updateFragment.text = String.Format("<color=" + (contains ? greenHex : redHex) + ">{0}</color>/{1}", curFragmentCountString, priceFragmentCountString);
                    updateFragment.gameObject.SetActive(true);
                    updateFragmentIcon.gameObject.SetActive(true);
                    updateFragmentIcon.sprite = FragmentIconLoader.GetSprite(fragmentItem.TypeId);
                    updateFragmentIcon.SetNativeSize();
                }
                else
                {
                    updateFragment.gameObject.SetActive(false);
                    updateFragmentIcon.gameObject.SetActive(false);
                }

                updateBtn.onClick.RemoveAllListeners();
                //upgrade data
                updateBtn.onClick.AddListener(() =>
                {
					// HasPrice is asked about the next level's resource list with a count of 1;
					// when it is not met, the upgrade alert opens and Unlock is not called.
					bool canBuy = player.Model.HasPrice(nextData.technologyPrice.ResourceList, 1);
					if (!canBuy)
					{
						var alert = manager.OpenPanel<UpgradeAlert>("GUI/UpgradeAlert", true, true, true, true, false, false);
						alert.Load(new UpgradeData(nextData), manager);
						return;
					}

					// A false result from Unlock ends the click with no effect or reload.
					if (!player.Unlock(nextData)) return;

                    AnimateUpgradeEffect();
                    // Reloading with the next id rebuilds the whole panel for the new level and
                    // rebinds this button, which is why its listeners were removed above. The
                    // captured data is still the level before the upgrade, and its rootTypeId goes
                    // to the manager.
                    Load(nextData.Id, manager);
                    manager.Load(data.rootTypeId);
                });
            }

        }

        private void AnimateUpgradeEffect()
        {
            effect3d.SetActive(true);
            swfAnimator.Play(new[] { UnitAnimator.State.attack });
            iconAnimator.SetTrigger("Animate");

            // StopUpgradeEffect is scheduled with a 0.75 delay; the two animators are not reset
            // here.
            this.Invoke(0.75f, StopUpgradeEffect);
        }

        public void StopUpgradeEffect()
        {
            effect3d.SetActive(false);
        }

        /// <summary>
        /// Shows the notification at index and, once it closes, the next one, so a list of three
        /// shows each in turn. An empty list shows none, because index 0 is past its last index of
        /// -1.
        /// </summary>
        void TryShowNotification(List<int> achieveList, int index = 0)
        {
            if (index > achieveList.Count-1)
            {
                return;
            }
            int nextIndex = index + 1;
            var panel = manager.ShowNotification(achieveList[index]);
            panel.OnClose += ()=> TryShowNotification(achieveList, nextIndex);
        }

        /// <summary>
        /// Values up to 999 are returned as they are. Larger values are divided by 1000 and keep
        /// one decimal digit, truncated; that digit is dropped when it is 0 or the whole part has
        /// three or more digits. The locale's thousand mark is then appended through the format
        /// string. So 1500 gives 1.5, 1050 gives 1, and 123456 gives 123.
        /// </summary>
        private string FormatDigits(int value)
        {
            if (value <= 999) return value.ToString();
            else
            {
                string s = ((float)value / 1000f).ToString();
                string resultString = "";
                if (s.Contains("."))
                {
                    string[] preString = s.Split(".".ToCharArray());
                    if (preString.Length > 1)
                    {
                        preString[1] = preString[1].Substring(0, 1);
                        if (preString[1] == "0" || preString[0].Length > 2)
                            s = preString[0];
                        else
                            s = preString[0] + "." + preString[1];
                    }
                }
                resultString = String.Format("{0}" + LocaleData.instance.commonThousand, s);
                return resultString;
            }
        }
    }
}
