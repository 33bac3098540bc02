/*
 * Win screen for a level scene. After the base setup it checks Main's chest drop list. A chest
 * entry turns the panel into a chest the player must click, which closes the panel and tries to
 * load the chest scene. Otherwise the other drops are listed and the list is cleared. Next and
 * restart hide the level view, then load the map or restart the level once the panel closes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class LevelWinPanel : BaseWinPanel
    {
        [SerializeField] protected Transform dropChest;
        protected LevelGUIManager levelGUI;

        public override void Load(BaseGUIManager gui, bool needAds)
        {
            base.Load(gui, needAds);

            levelGUI = gui as LevelGUIManager;
            // Only a LevelGUIManager works here; with any other manager the panel keeps just the
            // base setup.
            if (levelGUI == null)
            {
                Debug.LogError("Окно победы запусктилось не на той сцене, ожидалась LevelScene");
                return;
            }

            dropChest.gameObject.SetActive(false);
            if (Main.Instance.ChestDropList.Count > 0)
            {
                // The last chest entry is used if several exist.
                ChestViewDropData dropItem = Main.Instance.ChestDropList.LastOrDefault(item => item.ResourceType == ResourceType.ChestView) as ChestViewDropData;
                if (dropItem != null)
                {
                    ShowDropChest(dropItem);
                    
                    // Both buttons are hidden so the chest is the only way to leave; the drop list
                    // is left intact in this branch.
                    restartBtn.gameObject.SetActive(false);
                    nextBtn.gameObject.SetActive(false);
                }
                else
                {
                    ShowDropPanel(Main.Instance.ChestDropList.Where(f => f.ResourceType != ResourceType.ChestView && f.Sprite != null).ToList(), dropParentList[0]);
                    Main.Instance.ChestDropList.Clear();
                    Main.Instance.KilledLastWin = string.Empty;
                }

            }
            else ShowEmptyWin();
        }

        protected override void OnNextClick()
        {
            base.OnNextClick();
            
            levelGUI.LevelView.Hide();
            // The handler is added before the close animation starts, so it is in place when
            // OnClose is raised.
            this.OnClose += Main.Instance.LoadMapScene;
            PlayCloseAnim();
        }

        protected override void OnRestartClick()
        {
            base.OnRestartClick();
            
            levelGUI.LevelView.Hide();
            this.OnClose += Main.Instance.RestartLevelScene;
            PlayCloseAnim();
        }

        private void ShowDropChest(ChestViewDropData dropItem)
        {
            dropChest.gameObject.SetActive(true);
            Transform chestHolder = dropChest.Find("chestHolder");
            string prefabPath = dropItem != null ? dropItem.PrefabPath : "Chest/chest1";
            GameObject instance = Instantiate(Main.Instance.Prefabs.GetChest(prefabPath), chestHolder);
            if (instance != null)
            {
                Button dropChestBtn = dropChest.GetComponent<Button>();
                dropChestBtn.onClick.AddListener(() =>
                {
                    // Disabling the button on the first click keeps further clicks from adding
                    // more OnClose handlers.
                    dropChestBtn.enabled = false;

					if (levelGUI != null)
                    {
						levelGUI.LevelView.Hide();
                    }

                    this.OnClose += () => Main.Instance.TryLoadChestScene(true);
                    PlayCloseAnim();
                });
            }

            SoundView.Instance.LevelWin();
        }

        private void ShowEmptyWin()
        {
            SoundView.Instance.LevelWin();
        }
    }
}
