/*
 * Builds a static preview of a level from LevelData. CreateLevel destroys the previous cells and
 * objects, then instantiates one cell per cellMap entry and one object per objectMap entry under
 * this transform. Model coordinates become local units by dividing by 100. Cells sit at the centre
 * of their grid square, and objects are shifted by their sprite pivot.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelPreView : MonoBehaviour
{
    public Camera ViewCamera;

    private readonly List<CellView> cellList = new List<CellView>();
    private readonly List<ObjectView> objectList = new List<ObjectView>();

    public void CreateLevel(int levelId)
    {
        var data = LevelData.LevelDic[levelId];

        foreach (var item in cellList)
        {
            Destroy(item.gameObject);
        }
        cellList.Clear();

        foreach (var item in objectList)
        {
            Destroy(item.gameObject);
        }
        objectList.Clear();
        for (int i = 0; i < data.cellMap.Count; i++)
        {
            cellList.Add(CreateCell(data.cellMap[i]));
        }

        for (int i = 0; i < data.objectMap.Count; i++)
        {
            objectList.Add(CreateObject(data.objectMap[i], i));
        }
    }

    private CellView CreateCell(LevelData.CellData data)
    {
        var cellObj = Instantiate(Main.Instance.Prefabs.GetCommon("Cell"), transform);
        cellObj.name = string.Format("x {0} y {1}", data.x, data.y);
        var cell = cellObj.GetComponent<CellView>();
        cell.transform.localPosition = FromCellModel(data.x, data.y);

        var spriteRenderer = cell.GetComponentInChildren<SpriteRenderer>();
        // A cell without a SpriteRenderer child is returned without a tile sprite.
        if (spriteRenderer == null)
        {
            return cell;
        }

        spriteRenderer.sprite = Main.Instance.Sprites.GetLevelSprite("tile" + data.assetId);
        // Tiles use sorting order -1 so they draw behind every object.
        spriteRenderer.sortingOrder = -1;

        return cell;
    }

    private ObjectView CreateObject(LevelData.ObjectData data, int index)
    {
        var objectObj = Instantiate(Main.Instance.Prefabs.GetCommon("Object"), transform);
        var view = objectObj.GetComponent<ObjectView>();
        view.transform.localPosition = FromModel(new Vector3(data.x, data.y, 0));

        var spriteRenderer = objectObj.GetComponent<SpriteRenderer>();
        
        if (spriteRenderer == null)
        {
            return view;
        }

        spriteRenderer.sprite = Main.Instance.Sprites.GetLevelSprite("object" + data.assetId);
        // Sorting by index makes later objectMap entries draw over earlier ones.
        spriteRenderer.sortingOrder = index;
        spriteRenderer.flipX = data.reflected;

        var localPosition = view.transform.localPosition;
        // Pivot pixels are divided by 100, matching FromModel: a pivot of (50, 20) shifts the
        // object by (0.5, 0.2).
        localPosition.x += spriteRenderer.sprite.pivot.x / 100F;
        localPosition.y += spriteRenderer.sprite.pivot.y / 100F;

        view.transform.localPosition = localPosition;

        return view;
    }

    public Vector3 FromModel(Vector3 modelPos)
    {
        // Example: model position (250, 150) becomes (2.5, 1.5).
        return modelPos / 100F;
    }

    public Vector3 FromCellModel(int x, int y)
    {
        // Adding 0.5 reaches the cell centre: with a 100 by 100 cell size, cell (2, 1) maps to
        // model (250, 150) and then to local (2.5, 1.5).
        var modelPos = new Vector3((x + 0.5f) * ControlData.instance.cellSize.width,
            (y + 0.5f) * ControlData.instance.cellSize.height, 0);
        return FromModel(modelPos);
    }
}
