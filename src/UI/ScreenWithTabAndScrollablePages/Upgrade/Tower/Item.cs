/*
 * Shows one tower in the upgrade list as an icon button, and marks it as selected through a set of
 * highlight objects. When the player model has grade info for the tower, a click disables the
 * button, loads the upgrade scene for that tower and closes the navigation panel. An arrow shows
 * when towers from its branch are available. Otherwise the icon is greyed, an Emission child is
 * destroyed, and a click only opens a dialog panel. Both click handlers do nothing while the tab
 * manager's interaction is locked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.ScreenWithTabAndScrollablePages.Upgrade.Tower {
    public class Item : BaseItem {
        [SerializeField]
        private List<GameObject> selected;
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Button button;

        [SerializeField]
        private Material greyscale;
        [SerializeField]
        private GameObject disable, arraw;
        public override void Load(int dataId, BaseTab tab) {
            TowerTypeData data;
            // Ids missing from itemDic, or mapped to null, leave the item exactly as the prefab
            // set it.
            if (!TowerTypeData.itemDic.TryGetValue(dataId, out data)) {
                return;
            }
            if (data == null)
                return;

            icon.sprite = TowerIconLoader.GetSprite(dataId, TowerIconLoader.Type.preview);
            icon.SetNativeSize();

            if (Main.Instance.player.Model.IsTowerGradeInfoExist(data)) {
                disable.SetActive(false);

                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => {
                    if (tab.Manager.IteractionLocked) {
                        return;
                    }
                    // Disabling the button before starting the scene load stops a second click
                    // from starting another load.
                    button.enabled = false;

                    Main.Instance.LoadUpdateScene(dataId);
                    tab.Manager.NavigationPanel.Close();
                });

                arraw.SetActive(Main.Instance.player.Model.GetAllAvalableTowerFromBranch(data).Count > 0);
            } else {
                Destroy(button.GetComponentInChildren<Emission>());
                disable.SetActive(true);
                icon.material = greyscale;

                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => {
                    if (tab.Manager.IteractionLocked)
                        return;

                    tab.Manager.ShowDialogPanel(124, true, true, false, false);
                });

                arraw.SetActive(false);
            }

        }

        /// <summary>
        /// Shows or hides every highlight object and always reports success.
        /// </summary>
        public override bool SetSelected(bool value) {
            foreach (var element in selected) {
                element.SetActive(value);
            }
            return true;
        }
    }
}
