using System;
using UnityEngine;


/// <summary>
/// Holds the level's single hero view. Create builds it when the level model has a hero at time 0,
/// and DrawState draws it at the level's local time. The indexer and FindOnCell return it by model
/// id or by the cell it stands on, and null otherwise.
/// </summary>
public class HeroLayerView : MonoBehaviour
{
    private LevelView _levelView;

    public Action<HeroView, CellView> OnHeroViewClick;
    public Action OnLevelUp;
    public HeroView HeroView;
    public bool NeedSetFlagForHero;

    public HeroView this[string itemId]
    {
        get
        {
            if (HeroView == null)
            {
                return null;
            }
          
            if (HeroView.Model.Id == itemId)
            {
                return HeroView;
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
        if (HeroView == null)
        {
            return;
        }
            HeroView.DrawState(_levelView.LocalTime);       
    }

    public void Create()
    {
        if (_levelView.Model.GetHero(0) == null)
        {
            return;
        }
        HeroView = global::HeroView.Create(_levelView);
    }

    public HeroView FindOnCell(CellView cell)
    {
        // Both positions are resolved to level cells, so a hero anywhere inside the given cell
        // matches.
        if (HeroView != null && _levelView.Model.GetCell(cell.model.position) == _levelView.Model.GetCell(HeroView.Model.GetPosition(_levelView.LocalTime)))
        {
            return HeroView;
        }
        return null;
    }
}
