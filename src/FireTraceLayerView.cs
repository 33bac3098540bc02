/*
 * Keeps one FireTraceView per fire trace of the level model, keyed by trace id. It creates views
 * for traces that have not yet made their last hit and draws them each frame at the level's local
 * time. It destroys the views belonging to an enemy when EnemyLayerView removes that enemy.
 */
using System.Collections.Generic;
using UnityEngine;

public class FireTraceLayerView : MonoBehaviour
{
    private readonly Dictionary<string, FireTraceView> _fireTraceDic = new Dictionary<string, FireTraceView>(20);

    private int _prevCount;

    private LevelView _levelView;

    private void Awake()
    {
        _levelView = GetComponentInParent<LevelView>();
    }

    public void DrawState()
    {
        foreach (var fireTrace in _fireTraceDic.Values)
        {
            fireTrace.DrawState(_levelView.LocalTime);
        }
    }

    public void CreateAll()
    {
        // The scan runs only when the model's trace count differs from the last pass; _prevCount
        // starts at 0, so an empty dictionary is never scanned.
        if (_levelView.Model.fireTraceDic.Count == _prevCount)
        {
            return;
        }

        foreach (var fireTrace in _levelView.Model.fireTraceDic.Values)
        {
            if (_fireTraceDic.ContainsKey(fireTrace.id))
            {
                continue;
            }

            if (fireTrace.LastHit <= _levelView.LocalTime)
            {   //Create only fire trace - active now
                continue;
            }

            var newTrace = FireTraceView.Create(_levelView, fireTrace);
            _fireTraceDic.Add(fireTrace.id, newTrace);
        }

        _prevCount = _levelView.Model.fireTraceDic.Count;
    }

    public void Remove(EnemyModel enemy)
    {
        // Only traces that still have a view are destroyed; ids without a view are ignored.
        foreach (var fireTrace in enemy.FireTraceList)
        {
            FireTraceView fireTraceView;
            if (_fireTraceDic.TryGetValue(fireTrace.id, out fireTraceView))
            {
                _fireTraceDic.Remove(fireTrace.id);
                Destroy(fireTraceView.gameObject);
            }
        }
    }
}
