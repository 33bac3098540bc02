/*
 * One tower in the swap list. Clicking it highlights it and, when a start-level slot is selected,
 * swaps the two. The slot is reloaded with this tower, and this item is reloaded with the slot's
 * previous tower or removed if the slot had none. The list then closes. The info button opens this
 * tower's info panel on top.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class StartLevelTowerPanelItem : MonoBehaviour
    {
        [SerializeField]
        Image icon;
        [SerializeField]
        Image iconBack;
        [SerializeField]
        GameObject select;
        [SerializeField]
        Button button;
        [SerializeField]
        Button infoBtn;
        TowerTypeData data;

        public Button InfoBtn
        {
            get
            {
                return infoBtn;
            }
        }

        public static StartLevelTowerPanelItem Create()
        {
            var instance = Instantiate(Main.Instance.Prefabs.GetGui("GUI/StartLevelTowerPanelItem"));
            return instance.GetComponent<StartLevelTowerPanelItem>();
        }
        public void Load(TowerTypeData data, StartLevelPanel panel)
        {
            // A null tower comes from swapping with a slot that held none, so the item removes
            // itself instead of showing nothing.
            if (data == null)
            {
                panel.TowerPanel.RemoveItem(this);
                return;
            }
            this.data = data;
            icon.sprite = TowerIconLoader.GetSprite(data.Id, TowerIconLoader.Type.big);
            icon.SetNativeSize();
            iconBack.sprite = TowerIconLoader.GetSprite(data.Id, TowerIconLoader.Type.back);
            iconBack.SetNativeSize();//needed to resize to fit onto the back circle image
            // Listeners are cleared because Load runs again on every swap.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(delegate
            {
                panel.TowerPanel.DeselectAll();
                Select(true);

                if (panel.SelectedTowerItem != null)
                {
                    // The slot's tower is read before ReloadSelected replaces it. If the slot
                    // holds A and this item holds B, the slot gets B and this item reloads as A.
                    var tower = panel.SelectedTowerItem.Data;
                    panel.ReloadSelected(data);
                    this.Load(tower, panel);
                }
                panel.CloseTowerPanel();
            });

            infoBtn.onClick.RemoveAllListeners();
            infoBtn.onClick.AddListener(delegate () {
                // Uses the data captured by this Load call, so after a swap it shows the newly
                // loaded tower.
                panel.sceneManager.OpenTowerInfoPanel(data, onTop: true);
            });
        }

        public void Select(bool value)
        {
            select.SetActive(value);
        }

        public override string ToString()
        {
            return data.ToString();
        }
    }
}
