/*
 * Speed controls for the level. Load marks the normal button selected and adds click listeners.
 * Once the level has started, each button sets the level speed and swaps the selected sprite;
 * before that, it skips to the first wave. Both buttons pause the game again while the build panel
 * is active.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ProgressBarPanel : MonoBehaviour
    {
        [SerializeField] private Sprite normalSprite;
        [SerializeField] private Sprite selectedSprite;
        [SerializeField] private Button normalSpeedButton;
        public Button NormalSpeedButton { get { return normalSpeedButton; } }
        [SerializeField] private Button fastSpeedButton;
        [SerializeField] private Image normalSpeedButtonImg;
        [SerializeField] private Image fastSpeedButtonImg;

        public void Load(LevelGUIManager manager)
        {
            normalSpeedButtonImg.sprite = selectedSprite;
            fastSpeedButtonImg.sprite = normalSprite;
            normalSpeedButton.onClick.AddListener(() =>
            {
                if (manager.LevelView.IsLevelStarted)
                {
                    manager.LevelView.Speed = LevelView.NORMAL_SPEED;
                    normalSpeedButtonImg.sprite = selectedSprite;
                    fastSpeedButtonImg.sprite = normalSprite;
                }
                else
                {
                    // Before the level starts, either button calls SkipWave instead of changing
                    // speed, and the sprites stay unchanged.
                    manager.LevelView.SkipWave();
                }
                // Keeps the level paused while the build panel is active, the state
                // ShowTowerBuildPanel sets up.
                if (manager.BuildPanel.isActiveAndEnabled)
                {
                    manager.LevelView.PauseGame();
                }
            });
            fastSpeedButton.onClick.AddListener(() =>
            {
                if (manager.LevelView.IsLevelStarted)
                {
                    manager.LevelView.Speed = LevelView.FAST_SPEED;
                    normalSpeedButtonImg.sprite = normalSprite;
                    fastSpeedButtonImg.sprite = selectedSprite;
                }
                else
                {
                    manager.LevelView.SkipWave();
                }
                if (manager.BuildPanel.isActiveAndEnabled)
                {
                    manager.LevelView.PauseGame();
                }
            });
            
        }
    }
}
