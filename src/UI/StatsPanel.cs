/*
 * Shows the wave number, base health and money from LevelView events subscribed in Load. Short
 * animator triggers play when health drops or money changes, but only once the level has started.
 * Load also instantiates two effect prefabs whose SimpleUIAnimator plays on the offertory and
 * indulgence events. Load has to run before those events arrive; LevelGUIManager calls it in
 * Awake.
 */
using System;
using Garmerel.Uniswf;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class StatsPanel : MonoBehaviour
    {
        [SerializeField] private Text wave;
        [SerializeField] private Text baseHP;
        [SerializeField] private Animator redAnimator;
        [SerializeField] private Animator baseHPAnimator;
        [SerializeField] private Animator moneyAnimator;


        private SimpleUIAnimator offertory;
        private SimpleUIAnimator indulgence;
        [SerializeField] private Text moneyCountText;

        public Text MoneyCountText { get { return moneyCountText; } }

        /// <summary>
        /// Both start at 0, so the first health update never counts as damage.
        /// </summary>
        private int lastLeftedHP;
        private int lastMoneyCount;
        private LevelView levelView;

        public void Load(LevelView levelView)
        {
            this.levelView = levelView;
            levelView.OnMoneyChange += OnMoneyChange;
            levelView.OnBaseHPHistoryChange += SetBaseInfo;
            levelView.OnCurrentWaveInfoChange += SetWaveInfo;
            levelView.OnOffertory += PlayOffertory;
            levelView.OnIndulgents += PlayIndulgence;
            indulgence = Instantiate<GameObject>(Main.Instance.Prefabs.GetGui("GUI/indulgence"), transform)
                .GetComponentInChildren<SimpleUIAnimator>();
            offertory = Instantiate<GameObject>(Main.Instance.Prefabs.GetGui("GUI/offertory"), transform)
                .GetComponentInChildren<SimpleUIAnimator>();

        } 

        private void SetWaveInfo(WaveModel currentWaveModel)
        {
            // A null wave shows 0, for example "0/10" before the first wave.
            wave.text = String.Format("{0}/{1}", currentWaveModel != null ? currentWaveModel.number : 0, levelView.Model.waveList.Count);
        }

        private void SetBaseInfo(int leftedHP, int fullHP)
        {
            if (leftedHP < lastLeftedHP)
            {
                AnimateDamage();
            }
            lastLeftedHP = leftedHP;
            baseHP.text = String.Format("{0}/{1}", leftedHP, fullHP);
        }

        private void OnMoneyChange(int moneyCount)
        {
            // Any change, up or down, triggers the money animation.
            if (moneyCount != lastMoneyCount)
            {
                AnimateMoneyChange();
            }
            lastMoneyCount = moneyCount;
            moneyCountText.text =(moneyCount).ToString();
        }

        private void AnimateDamage()
        {
            if (!levelView.IsLevelStarted)
            {
                return;
            }
            redAnimator.SetTrigger("Animate");
            baseHPAnimator.SetTrigger("Animate");
        }

        private void AnimateMoneyChange()
        {
            if (!levelView.IsLevelStarted)
            {
                return;
            }
            moneyAnimator.SetTrigger("Animate");            
        }

        public void PlayOffertory()
        {
            // Ignored while the effect object is active, so a repeated event does not restart a
            // running effect.
            if(offertory.gameObject.activeSelf) return;
            offertory.Play(UnitAnimator.State.attack,false,true);
        }

        public void PlayIndulgence()
        {
            if (indulgence.gameObject.activeSelf) return;
            indulgence.Play(UnitAnimator.State.attack, false, true);
        }

    }
}
