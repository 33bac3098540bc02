/*
 * Visual and input handler for one level cell. It builds itself from a cell model, forwards
 * pointer events to the level view, and shows or hides the tower range circle and rally flags. The
 * hero flag is shared on the level view, while each cell owns its soldier flag. Both flags are
 * created on first use and only toggled active afterwards. DrawState runs per cell, so every cell
 * draws and checks the shared hero flag each frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;

public class CellView : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler
{
    public LevelView levelView;
    public CellModel model;
    GameObject towerArea;
    FlagView soldierFlag;

    [SerializeField]
    private SpriteRenderer spriteRenderer;

    public static CellView Create(LevelView levelView, CellModel cellModel)
    {
        // The object is named after its grid coordinates and placed by the level's cell-to-scene
        // conversion. A sortingOrder of -1 draws the tile beneath sprites at order 0 in the same
        // sorting layer.
        var go = Instantiate(Main.Instance.Prefabs.GetCommon("Cell"));
        go.name = string.Format("x {0} y {1}", cellModel.x, cellModel.y);

        go.transform.SetParent(levelView.Layers.cell.transform);

        var view = go.GetComponent<CellView>();
        view.levelView = levelView;
        view.model = cellModel;
        view.transform.localPosition = view.levelView.FromCellModel(cellModel.x, cellModel.y);

        view.spriteRenderer.sprite = Main.Instance.Sprites.GetLevelSprite("tile" + cellModel.tileAssetId);
        view.spriteRenderer.sortingOrder = -1;

        return view;
    }

    public void DrawState(float localTime)
    {
        if (levelView.HeroFlag != null)
        {
            levelView.HeroFlag.DrawState(localTime);
            HeroView hero = levelView.Layers.hero.HeroView;
            if (hero != null)
            {
                // The hero flag hides once the hero has reached its point or is fighting.
                if (hero.Model.IsNearPoint || hero.Model.InFight)
                {
                    HideHeroFlag();
                }
            }
        }

        if (soldierFlag != null)
        {
            soldierFlag.DrawState(localTime);
            // The soldier flag hides when the cell has no tower at this time, or when the tower
            // has soldiers and every one is at its point or fighting. All returns true on an empty
            // soldier list.
            if (model[localTime] == null || (model.HasTowerWithSoldiers(localTime) && model[localTime].sordierList.All(item => item.IsNearPoint || item.InFight)))
            {
                HideSoldierFlag();
            }
        }
    }

    /// <summary>
    /// Нажатие на клетку
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerDown(PointerEventData eventData)
    {
        // Ignored unless InputHelper reports a touch-down; the press raycast's world position lets
        // the level find what was hit.
        if (!InputHelper.TouchDown())
        {
            return;
        }
        levelView.FindOnCell(this, eventData.pointerPressRaycast.worldPosition);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!InputHelper.TouchMove())
        {
            return;
        }
        levelView.MoveBuffArea(transform.position);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!InputHelper.TouchUp())
        {
            return;
        }
        levelView.HideBuffArea();
    }

    public void TryShowTowerArea()
    {
        if (model[levelView.LocalTime] == null)
        {
            return;
        }

        bool isForFlag = model.HasTowerWithSoldiers(levelView.LocalTime);
        // Uses the rally radius for towers with soldiers and the attack range otherwise, doubled
        // and divided by the cell width in integer arithmetic. Range 130 with width 100 gives 260
        // / 100 = 2.
        int cellDiameter = (isForFlag ? model[levelView.LocalTime].data.radiusRally : model[levelView.LocalTime].data.Range) * 2 / ControlData.instance.cellSize.width;
        ShowTowerArea(isForFlag, cellDiameter);
    }

    public void ShowTowerArea(bool isForFlag, float cellDiameter)
    {
        // A previous area is destroyed, not stacked. The new one is scaled by the diameter, with y
        // also multiplied by the flatten coefficient.
        StopAllCoroutines();
        if (towerArea != null)
        {
            Destroy(towerArea);
        }
        towerArea = Instantiate(Main.Instance.Prefabs.GetCommon("TowerArea"));
        towerArea.transform.localScale = new Vector3(towerArea.transform.localScale.x * cellDiameter,
            towerArea.transform.localScale.y * cellDiameter * ControlData.instance.towerRadiusFlattenCoef,
            towerArea.transform.localScale.z);

        towerArea.transform.SetParent(levelView.Layers.defaults);
        towerArea.transform.localPosition = this.transform.localPosition;
    }

    public void HideTowerArea()
    {
        if (towerArea != null)
        {
           // Plays the close animation, then destroys the area 0.25 s later and clears the field.
           towerArea.GetComponentInChildren<Animator>().SetTrigger("Close");
            this.Invoke(0.25f, () =>
                {
                    Destroy(towerArea);
                    towerArea = null;
                });
        }
    }

    public bool ShowHeroFlag(Vector3 position)
    {
        levelView.HideCross();
        // The controller decides whether the hero may move to the model position. On refusal a
        // cross is shown at the spot and nothing else changes.
        var canMove = levelView.Controller.MoveHeroFlag(levelView.LocalTime, levelView.ToModel(position));
        if (!canMove)
        {
            levelView.ShowCross(position);
            return false;
        }

        if (levelView.HeroFlag == null)
        {
            levelView.HeroFlag = Instantiate(Main.Instance.Prefabs.GetCommon("Flag")).GetComponent<FlagView>();
            levelView.HeroFlag.transform.SetParent(levelView.Layers.defaults, false);
        }

        levelView.HeroFlag.transform.position = position;
        levelView.HeroFlag.gameObject.SetActive(true);
        levelView.HeroFlag.Init(levelView.LocalTime);
        // A stopped game is set to speed 10 and unpaused so the hero starts moving.
        if (levelView.Speed <= 0)
        {
            levelView.Speed = 10;
        }
        levelView.UnPauseGame();
        return true;
    }

    public void HideHeroFlag()
    {
        // Assumes ShowHeroFlag has already created the shared flag.
        levelView.HeroFlag.gameObject.SetActive(false);
    }

    public void ShowSoldierFlag(Vector3 position)
    {
        levelView.HideCross();
        if (soldierFlag == null)
        {
            soldierFlag = Instantiate(Main.Instance.Prefabs.GetCommon("Flag")).GetComponent<FlagView>();
            soldierFlag.transform.SetParent(levelView.Layers.defaults);
        }

        soldierFlag.transform.position = position;
        soldierFlag.gameObject.SetActive(true);
        soldierFlag.Init(levelView.LocalTime);
        // Placing the soldier flag also closes the tower area.
        this.HideTowerArea();
    }

    public void HideSoldierFlag()
    {
        // Assumes ShowSoldierFlag has already created this cell's flag.
        soldierFlag.gameObject.SetActive(false);
    }

	public void TurnOff()
	{
		// Destroys the GameObject holding the tile renderer; nothing here recreates it.
		Destroy(this.spriteRenderer.gameObject);
	}
}
