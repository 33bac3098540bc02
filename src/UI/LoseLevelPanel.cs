/*
 * Fills the lose screen from a LevelModel: the killed count, the base health and a hint chosen for
 * the player. Its buttons hide the level view and then, on the panel's OnClose, load the map,
 * restart the level or open upgrades.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class LoseLevelPanel : BasePanel
    {
        [SerializeField] private Text killedText;
        [SerializeField] private Text savedText;
        [SerializeField] protected Button exitBtn;
        [SerializeField] protected Button replayBtn;
        [SerializeField] protected Button upgradeBtn;
        [SerializeField] private GameObject withButtonView;
        [SerializeField] private GameObject onlyTextView;

        public void Load(LevelModel level, LevelGUIManager levelManager)
        {
            manager = levelManager;
            exitBtn.onClick.AddListener(() =>
            {
                SoundView.Instance.ButtonClick();
                levelManager.LevelView.Hide();
                // The scene load is attached to OnClose before PlayCloseAnim, so it runs only as
                // the panel closes.
                OnClose += Main.Instance.LoadMapScene;
                PlayCloseAnim();
            });
            replayBtn.onClick.AddListener(() =>
            {
                SoundView.Instance.ButtonClick();
                levelManager.LevelView.Hide();
                OnClose += Main.Instance.RestartLevelScene;
                PlayCloseAnim();
            });
            killedText.text = string.Format("{0}<color=#FFD400FF>/{1}</color>", level.KilledCount, level.EnemyCount);
            // Health is read at key float.MaxValue rather than at the view's local time, then
            // truncated to int.
            savedText.text = string.Format("{0}<color=#FFD400FF>/{1}</color>", (int) level.baseHealthHistory[float.MaxValue],
                level.data.baseMaxHp);
            SoundView.Instance.LevelLose();
            var hint = Main.Instance.player.GetHintForLevel(level.data.id);
            // The upgrade-tower hint gets the layout with an upgrade button, and any other hint
            // gets text only; both put hint.description into the first Text child.
            if (hint.id == HintData.upgradeTowerHint.id)
            {
                withButtonView.SetActive(true);
                onlyTextView.SetActive(false);
                upgradeBtn.onClick.AddListener(() =>
                {
                    SoundView.Instance.ButtonClick();
                    OnClose += () => { Main.Instance.LoadUpgradeScene(false); };
                    levelManager.LevelView.Hide();
                    PlayCloseAnim();
                });
                withButtonView.GetComponentInChildren<Text>().text = hint.description;
            }
            else
            {
                withButtonView.SetActive(false);
                onlyTextView.SetActive(true);
                onlyTextView.GetComponentInChildren<Text>().text = hint.description;
            }
        }
    }
}
