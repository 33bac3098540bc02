/*
 * Keeps one SoldierView for each soldier model in the level, keyed by the model's Id, and pools
 * the views once they are removed. CreateAll keeps the views in step with the model's soldierDic
 * at the level's local time. It makes views for new soldiers and pools views whose soldier is gone
 * or has finished dying. Pools are keyed by the soldier type id in Data.id, so a pooled view is
 * only reused for the same type. DrawState forwards the current time to each live view, and
 * FindOnCell finds the views standing on a given cell.
 */
using UnityEngine;
using System.Linq;

public class SoldierLayerView: MonoBehaviour
{
    /// <summary>
    /// Live views, keyed by the model Id that SoldierView.Model uses to look up its soldier.
    /// </summary>
    readonly System.Collections.Generic.Dictionary<string, SoldierView> _itemDic = new System.Collections.Generic.Dictionary<string, SoldierView>(20);
    /// <summary>
    /// Idle views grouped by Data.id.
    /// </summary>
    readonly System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<SoldierView>> _itemPoolDic = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<SoldierView>>();
    /// <summary>
    /// Reused buffer holding the values snapshot that DrawState iterates.
    /// </summary>
    readonly System.Collections.Generic.List<SoldierView> _drawList = new System.Collections.Generic.List<SoldierView>();
    public System.Action<SoldierView, CellView> OnItemClick;
    LevelView _levelView;


    public SoldierView this[string itemId]
    {
        get
        {
            SoldierView ret;
            if (this._itemDic.TryGetValue(itemId, out ret))
            {
                return ret;
            }
            // Unknown ids give null instead of throwing.
            return null;
        }
    }

    void Start()
    {
        this._levelView = this.GetComponentInParent<LevelView>();
    }

    public void DrawState()
    {
        this._drawList.Clear();
        // Iterates a copy of the values rather than the live dictionary.
        this._drawList.AddRange(this._itemDic.Values);
        foreach (var view in this._drawList)
        {
            view.DrawState(this._levelView.LocalTime);
        }
    }

    public void CreateAll()
    {
        // Only makes views for soldiers that have no view yet and whose LastDeathTime is still
        // ahead of the local time.
        foreach (var model in
            this._levelView.Model.soldierDic.Values.Where(
                f => !this._itemDic.ContainsKey(f.Id) && f.LastDeathTime > this._levelView.LocalTime))
        {
            this.Create(model);
        }
        var removeList = new System.Collections.Generic.List<string>(5);
        // Because && binds tighter than ||, a view is removed if its model is gone, or if the
        // soldier is disabled and its die animation finished (nonzero and in the past). Ids are
        // collected first because Remove changes _itemDic.
        removeList.AddRange(
            this._itemDic.Keys.Where(
                itemId => !this._levelView.Model.soldierDic.ContainsKey(itemId) || !this._levelView.Model.soldierDic[itemId].IsNowEnabled && this._itemDic[itemId].dieAnimationFinishTime != 0 && this._itemDic[itemId].dieAnimationFinishTime < this._levelView.LocalTime));
        foreach (var itemId in removeList)
        {
            this.Remove(this._itemDic[itemId]);
        }
    }

    void Create(SoldierModel model)
    {
        int genId = model.Data.id;
        SoldierView view;
        if (this._itemPoolDic.ContainsKey(genId) && this._itemPoolDic[genId].Count > 0)
        {
            // A pooled view only gets its Id rebound through SetModel. A new view from
            // SoldierView.Create binds the model itself.
            view = this._itemPoolDic[genId][0];
            view.SetModel(model);
            this._itemPoolDic[genId].RemoveAt(0);
        }
        else
        {
            view = SoldierView.Create(this._levelView, model);
        }
        // Add throws on a duplicate Id, and CreateAll's ContainsKey filter prevents that.
        this._itemDic.Add(model.Id, view);
    }

    public void Remove(SoldierView view)
    {
        var genId = view.Model.Data.id;
        // The asserts catch a view pooled twice and a view that is not live.
        Debug.AssertFormat(!this._itemPoolDic.ContainsKey(genId) || !this._itemPoolDic[genId].Contains(view),
        "Этот солдат дважды попадает в пул (он уже там!): Id {0}",
        view.Id);
        Debug.AssertFormat(this._itemDic.ContainsKey(view.Id), "Этого солдата нет в списке визуализации: Id {0}", view.Id);
        this._itemDic.Remove(view.Id);
        if (!this._itemPoolDic.ContainsKey(genId))
        {
            this._itemPoolDic.Add(genId, new System.Collections.Generic.List<SoldierView>());
        }
        this._itemPoolDic[genId].Add(view);
        view.Hide();
    }

    public System.Collections.Generic.List<SoldierView> FindOnCell(CellView cell)
    {
        var ret =
            this._itemDic.Values.Where(
                item =>
                this._levelView.Model.GetCell(cell.model.position) ==
                this._levelView.Model.GetCell(item.Model.GetPosition(this._levelView.LocalTime))).ToList();

        return ret;
    }
}
