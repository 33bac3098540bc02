/*
 * Holds the background sprite and one CellView per cell of the level model, and forwards per-frame
 * drawing and turn-off to each. CreateAll appends to the list, so calling it twice duplicates
 * every cell. DrawState reads the level view found in Start.
 */
using UnityEngine;

public class CellLayerView : MonoBehaviour
{
    LevelView levelView;
    [SerializeField]
    SpriteRenderer view;

    public SpriteRenderer View
    {
        get { return this.view; }
    }
    public readonly System.Collections.Generic.List<CellView> itemsList = new System.Collections.Generic.List<CellView>();

    void Start()
    {
        this.levelView = GetComponentInParent<LevelView>();
    }

    public void CreateAll(LevelView level)
    {
        foreach (var model in level.Model.cellList)
        {
            this.itemsList.Add(CellView.Create(level, model));
        }
    }


    public void DrawState()
    {
        foreach (var item in this.itemsList)
        {
            item.DrawState(this.levelView.LocalTime);
        }
    }

    public void TurnOff()
    {
        foreach (var item in this.itemsList)
        {
            item.TurnOff();
        }
    }

    public void SetNight()
    {
        this.view.color = new Color(0, 0.5f, 1);
    }
}
