/*
 * Keeps one TowerView for each tower model the cells hold at the level's local time. CreateAll
 * compares the cell layer's items with the views keyed by tower Id. It makes new views, with sound
 * and fog for towers whose data has prevId 0, and destroys views whose tower no cell holds any
 * more, with sound and a demolition effect. Removed views are destroyed, not pooled. DrawState
 * forwards the local time to each view.
 */
using UnityEngine;

public class TowerLayerView: MonoBehaviour
{
    readonly System.Collections.Generic.Dictionary<string, TowerView> _itemDic = new System.Collections.Generic.Dictionary<string, TowerView>();
    LevelView _levelView;

    public TowerView this[string itemId]
    {
        get
        {
            TowerView res;
            return this._itemDic.TryGetValue(itemId, out res) ? res : null;
        }
    }

    void Start()
    {
        this._levelView = this.GetComponentInParent<LevelView>();
    }


    public bool NeedSetFlagForSoldier
    {
        get;
        set;
    }

    public void DrawState()
    {
        foreach (TowerView towerView in this._itemDic.Values)
        {
            towerView.DrawState(this._levelView.LocalTime);
        }
    }

    public void CreateAll()
    {
        foreach (var cell in this._levelView.Layers.cell.itemsList)
        {
            // The cell's indexer gives the tower it holds at that time, or null when it is empty.
            var model = cell.model[this._levelView.LocalTime];
            if (model == null)
            {
                continue;
            }
            string id = model.Id;
            if (!this._itemDic.ContainsKey(id))
            {
                var item = TowerView.Create(cell, model);
                this._itemDic.Add(id, item);
                // Spawn sound and fog play only for towers whose data has prevId 0.
                if (model.data.prevId == 0)
                {
                    SoundView.Instance.SpawnTower(this._levelView.LocalTime);
                    this._levelView.Layers.blow.CreateFog(item.transform.position);
                }
            }
        }
        var removeList = new System.Collections.Generic.List<string>(5);
        foreach (string itemId in this._itemDic.Keys)
        {
            // The flag is set when some cell still holds a tower with this id. Ids with no match
            // go into removeList.
            bool towerDead = false;
            foreach (var cell in this._levelView.Layers.cell.itemsList)
            {
                var model = cell.model[this._levelView.LocalTime];
                if (model == null)
                {
                    continue;
                }
                if (itemId == model.Id)
                {
                    towerDead = true;
                    break;
                }
            }
            if (!towerDead)
            {
                removeList.Add(itemId);
            }
        }
        // Removal waits until the key loop ends, because changing _itemDic while enumerating its
        // keys throws.
        foreach (string itemId in removeList)
        {
            this.RemoveTower(itemId);
        }
    }

    void RemoveTower(string id)
    {
        SoundView.Instance.RemoveTower(this._levelView.LocalTime);
        this._levelView.Layers.blow.CreateDemolition(this._itemDic[id].transform.position);
        Object.Destroy(this._itemDic[id].gameObject);
        this._itemDic.Remove(id);
    }
}
