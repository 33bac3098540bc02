/*
 * Drives one tower tab on the upgrade screen. Load sets the icons, then picks one of four states
 * from the enable and unlocked flags and data.IsUpgradeComplete, shows the matching panel and
 * rewires the button. Disabled tabs turn gray and open a dialog. Locked tabs open
 * UnlockTowerAlert. Tabs with an upgrade in progress show a countdown kept fresh by
 * SetLeftedTimeCrtn. Finished tabs show fragment progress toward the next level and open the
 * manager's UpdateGUIPanel. The data and manager fields set in Load are read later by the click
 * handlers and the coroutine, so Load must run before either.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using System.Collections;
using PFExtensions;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class UpdateGUIItem : MonoBehaviour 
    {
        [SerializeField] Image icon;
        [SerializeField] Image iconBack;
        [SerializeField] Button button;
        [SerializeField] Animator anim;
        [SerializeField] GameObject disable;
        [SerializeField] Material grayScaleMaterial;
        [SerializeField] GameObject progressPanel;
        [SerializeField] GameObject timerPanel;
        [SerializeField] GameObject unlockPanel;
        [SerializeField] Image progress;
        [SerializeField] Image fragmentIcon;
        [SerializeField] Image fullFragmentIcon;
        [SerializeField] Text upgradeTime;
        [SerializeField] Text updateFragment;
        /// <summary>
        /// Level shown on this tab, taken from TowerTypeData.itemDic in Load; the countdown polls
        /// its remaining time.
        /// </summary>
        TowerTypeData data;
        UpdateGUIManager manager;

        public Button Button
        {
            get { return button; }
        }

        public Animator Anim
        {
            get { return anim; }
        }
        
        /// <summary>
        /// towerId is used directly as a key into itemDic. When enable is false the disabled branch
        /// runs whatever unlocked says.
        /// </summary>
        public void Load(int towerId, UpdateGUIManager manager, bool enable, bool unlocked)
        {
            this.data = TowerTypeData.itemDic[towerId];
            var nextData = data.NextLevel;
            this.manager = manager;
            icon.sprite = TowerIconLoader.GetSprite(data.Id, TowerIconLoader.Type.big);
            icon.SetNativeSize();
            iconBack.sprite = TowerIconLoader.GetSprite(data.Id, TowerIconLoader.Type.back);
            iconBack.SetNativeSize();

            disable.SetActive(!enable);
            if (enable)
            {
                // Clearing the materials undoes the grayscale a previous disabled Load may have
                // set, since the same item is reloaded by the manager.
                icon.material = null;
                iconBack.material = null;

                if (unlocked)
                {
                    if (data.IsUpgradeComplete)
                    {
                        unlockPanel.SetActive(false);
                        progressPanel.SetActive(true);
                        timerPanel.SetActive(false);

                        // Progress is shown only when a next level exists, its price lists
                        // fragments and this level is not the maximum; only the first fragment
                        // entry is counted.
                        if (nextData != null && nextData.technologyPrice.Fragment.Any() && !data.IsMaxUpgrade)
                        {
                            var item = nextData.technologyPrice.Fragment.First();
                            var model = Main.Instance.player.Model;
                            // Owned count over required count, with a missing dictionary key
                            // counted as 0: owning 3 of 10 gives 0.3 and the text "3/10". A value
                            // of 1 or more switches to the full fragment icon below.
                            progress.fillAmount = (model.fragmentDict.ContainsKey(item.TypeId) ? model.fragmentDict[item.TypeId] : 0) / (float)item.Quantity;
                            updateFragment.gameObject.SetActive(true);
                            updateFragment.text = string.Format("{0}/{1}", Main.Instance.player.Model.fragmentDict.ContainsKey(item.TypeId) ? Main.Instance.player.Model.fragmentDict[item.TypeId] : 0, item.Quantity);
                            if (progress.fillAmount >= 1)
                            {
                                fullFragmentIcon.gameObject.SetActive(true);
                                fragmentIcon.gameObject.SetActive(false);
                            }
                            else
                            {
                                fullFragmentIcon.gameObject.SetActive(false);
                                fragmentIcon.gameObject.SetActive(true);
                                fragmentIcon.sprite = FragmentIconLoader.GetSprite(item.TypeId);
                                fragmentIcon.SetNativeSize();
                            }
                        }
                        else
                        {
                            updateFragment.gameObject.SetActive(false);
                            progressPanel.SetActive(false);
                        }

                        // Clearing listeners before adding means a reload replaces the click
                        // handler instead of stacking another one on top.
                        button.onClick.RemoveAllListeners();
                        button.onClick.AddListener(() =>
                        {
                            // Closes the other tabs' animators, opens this one, then loads this
                            // tower's details into the shared panel.
                            manager.AnimateOpen(anim);
                            manager.UpdateGUIPanel.Load(towerId, manager);
                        });
                    }
                    else
                    {
                        unlockPanel.SetActive(false);
                        progressPanel.SetActive(false);
                        timerPanel.SetActive(true);

                        button.onClick.RemoveAllListeners();
                        button.onClick.AddListener(() =>
                        {
                            var panel = manager.OpenPanel<CompleteUnlockTowerAlert>("GUI/CompleteUnlockTowerAlert", true, true, true, true, false, false);
                            // The remaining time is read when the button is clicked, not when the
                            // tab was loaded.
                            panel.Load(data, manager, this, data.LeftedTimeUpgradeComplete);
                        });

                        // Keeps the timer text current until the remaining time reaches zero.
                        StartCoroutine(SetLeftedTimeCrtn());
                    }
                }
                else
                {
                    unlockPanel.SetActive(true);
                    progressPanel.SetActive(false);
                    timerPanel.SetActive(false);

                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() =>
                    {
                        var a = manager.OpenPanel<UnlockTowerAlert>("GUI/UnlockTowerAlert", true, true, true, true, false, false);
                        a.Load(data, manager);
                        // Checked when the alert closes: if the tower still has an unfinished
                        // upgrade, the completion alert opens straight after.
                        a.OnClose += () =>
                        {
                            if (!data.IsUpgradeComplete)
                            {
                                var panel = manager.OpenPanel<CompleteUnlockTowerAlert>("GUI/CompleteUnlockTowerAlert", true, true, true, true, false, false);
                                panel.Load(data, manager, this, data.LeftedTimeUpgradeComplete);
                            }
                        };
                    });
                }
            }
            else
            {
                // Removes the Emission component found under the button, so the disabled tab loses
                // it.
                Destroy(button.GetComponentInChildren<Emission>());
                icon.material = grayScaleMaterial;
                iconBack.material = grayScaleMaterial;
                progressPanel.SetActive(false);
                timerPanel.SetActive(false);
                unlockPanel.SetActive(false);
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() =>
                {
                    manager.ShowDialogPanel(125, true, true, false, false);
                });
            }
        }

        /// <summary>
        /// Every half second, clamps the remaining time to at least zero and either shows it or, at
        /// zero, finishes.
        /// </summary>
        IEnumerator SetLeftedTimeCrtn()
        {
            while (true)
            {
                var leftedTimestamp = Mathf.Max(0, data.LeftedTimeUpgradeComplete);
                if (leftedTimestamp == 0)
                {
                    // Reloading the whole tab set for the root type reloads this item, which now
                    // takes the completed branch.
                    manager.Load(data.rootTypeId);
                    // Stops every coroutine on this item; break then ends this one.
                    StopAllCoroutines();
                    break;
                }

                // The remaining value is turned into a date and measured from the epoch to get a
                // TimeSpan. Days fold into hours, so 1 day 2 h 5 min 9 s is shown with 26 hours, 5
                // minutes and 9 seconds.
                var leftedTime = leftedTimestamp.GetUtcDateTime().Subtract(PFExtension.UNIX_EPOCH);
                upgradeTime.text = string.Format(LocaleData.instance.commonHourMinSecFormat, leftedTime.Days * 24 + leftedTime.Hours, leftedTime.Minutes, leftedTime.Seconds);
                yield return new WaitForSeconds(0.5f);
            }
        }
    }
}
