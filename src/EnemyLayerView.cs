/*
 * Keeps one EnemyView per enemy of the level model, keyed by enemy id, and drives their drawing
 * each frame. CreateAll brings the views in line with the model's enemy dictionary. It adds views
 * for enemies still alive at the level's local time and removes views whose model is gone or whose
 * death animation has finished. DrawState then asks each view to draw itself at that time. Views
 * can remove themselves through Remove while drawing, so drawing works over a copy of the views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Profiling;

public class EnemyLayerView : MonoBehaviour
{
    private readonly Dictionary<string, EnemyView> _itemDic = new Dictionary<string, EnemyView>(20);
    private readonly List<EnemyView> _drawList = new List<EnemyView>();
    private readonly List<string> _removeList = new List<string>(5);

    private LevelView _levelView;

    public System.Action<EnemyView, CellView> OnItemClick;

    public Dictionary<string, EnemyView> ItemDic
    {
        get { return _itemDic; }
    }

    public EnemyView this[string itemId]
    {
        get
        {
            EnemyView value;
            if (_itemDic.TryGetValue(itemId, out value))
            {
                return value;
            }
            return null;
        }
    }

    private void Start()
    {
        _levelView = GetComponentInParent<LevelView>();
    }

    public void DrawState()
    {
        // Copying the values first matters because EnemyView.DrawState can call Remove on this
        // layer, which changes _itemDic; enumerating the dictionary itself would then throw.
        _drawList.Clear();
        _drawList.AddRange(_itemDic.Values);

        foreach (var item in _drawList)
        {
            if (item != null) item.DrawState(_levelView.LocalTime);
        }
    }

    public void CreateAll()
    {
        //Add new enable
        {
            // Only enemies without a view whose DeathTime lies after the current local time get
            // one, so an enemy already dead when this pass runs is never given a view.
            var newList = _levelView.Model.enemyDic.Values.Where(f =>
                !_itemDic.ContainsKey(f.Id) && f.DeathTime > _levelView.LocalTime);
            foreach (var item in newList)
            {
                Create(item);
            }
        }

        //Remove old disabled
        {
            // Ids are collected before any removal because Remove deletes from _itemDic, which the
            // query enumerates. A living view resets dieAnimationFinishTime to 0 each frame, so it
            // never matches the second condition.
            _removeList.Clear();
            _removeList.AddRange(_itemDic.Keys.Where(itemId =>
                !_levelView.Model.enemyDic.ContainsKey(itemId) || (!_levelView.Model.enemyDic[itemId].IsNowEnabled &&
                                                                   _itemDic[itemId].dieAnimationFinishTime != 0 &&
                                                                   _itemDic[itemId].dieAnimationFinishTime <
                                                                   _levelView.LocalTime)));
            foreach (var itemId in _removeList)
            {
                Remove(_itemDic[itemId]);
            }
        }
    }

    private void Create(EnemyModel model)
    {
        var itemView = EnemyView.Create(_levelView, model);
        _itemDic.Add(model.Id, itemView);
    }

    public void Remove(EnemyView view)
    {
        // Reads view.Model, which is null once the model has left the level's enemy dictionary,
        // so the kill callback and the fire-trace cleanup are skipped then.
        if(_levelView.OnEnemyKilled != null && view.Model != null)
            _levelView.OnEnemyKilled(view.Model.Data.id);

        _itemDic.Remove(view.Id);
        view.Hide();
        if (view.Model != null)
            _levelView.Layers.fireTrace.Remove(view.Model);
        Destroy(view.gameObject);
    }
}
