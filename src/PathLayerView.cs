/*
 * Shows the level path nearest a click as a row of arrow views that drift along it. ShowPath picks
 * the closest path, clears the old arrows and places new ones 100 units apart. DrawState then
 * moves and turns those arrows every frame from the level's local time. Arrow objects are never
 * destroyed: HidePath moves them into a pool, and Create takes from that pool before making new
 * ones. Start must run before ShowPath or DrawState, because both read the parent LevelView
 * through _level.
 */
using System.Linq;
using UnityEngine;

public class PathLayerView: MonoBehaviour
{
    readonly System.Collections.Generic.List<PathArrowView2d> _itemList = new System.Collections.Generic.List<PathArrowView2d>(10);
    readonly System.Collections.Generic.List<PathArrowView2d> _itemPool = new System.Collections.Generic.List<PathArrowView2d>(10);
    LevelView _level;

    const float ArrowDistance = 100f;

    void Start()
    {
        this._level = this.GetComponentInParent<LevelView>();
    }

    PathData selectPath;

    public void ShowPath(Vector3 modelPosClick)
    {
        var lastSelectPath = this.selectPath;
        var pathDict = this._level.Model.data.pathDict;
        // Starts from the first path so that, with a single path, it stays chosen even if its
        // distance is not below float.MaxValue; an empty dictionary leaves it null.
        this.selectPath = pathDict.Values.FirstOrDefault();
        var minDistance = float.MaxValue;
        foreach (var path in pathDict.Values)
        {
            var distance = path.GetDistance(modelPosClick);
            if (distance < minDistance)
            {
                this.selectPath = path;
                minDistance = distance;
            }
        }

        // Clicking nearer the same path again keeps the current arrows and builds nothing.
        if (this.selectPath == lastSelectPath)
        {
            return;
        }
        lastSelectPath = this.selectPath;
        this.HidePath();
        if (lastSelectPath == null)
        {
            return;
        }
        this.selectPath = lastSelectPath;
        // Places floor(totalLength / 100) + 1 arrows: a length of 250 gives i = 0, 1, 2, at 0, 100
        // and 200.
        for (var i = 0; i <= this.selectPath.totalLength / ArrowDistance; ++i)
        {
            this.Create(this._level.FromModel(this.selectPath[ArrowDistance * i]));
        }
    }

    public void HidePath()
    {
        this.selectPath = null;
        // RemoveToPool takes the view out of _itemList, so always taking index 0 empties the list.
        while (this._itemList.Count > 0)
        {
            this.RemoveToPool(this._itemList[0]);
        }
    }

    public void DrawState()
    {
        if (this.selectPath == null)
        {
            return;
        }
        // Keeps the fractional part of LocalTime / 10 and inverts it. At time 12 this is 1.2, then
        // 0.2, then 0.8, so arrows sit at 80, 180, 280 and slide 100 units toward the path start
        // every 10 time units.
        var delta = this._level.LocalTime / 10f;
        delta -= (int)delta;
        delta = 1 - delta;
        for (var i = 0; i < this._itemList.Count; ++i)
        {
            var distance = ArrowDistance * (delta + i);
            // Arrows whose offset passes the path's end are hidden rather than removed, so the
            // arrow count stays the same.
            this._itemList[i].gameObject.SetActive(this.selectPath.totalLength > distance);
            var posModel = this.selectPath[distance];
            this._itemList[i].transform.position = this._level.FromModel(posModel);
            var angle = Utils2d.CalculateAngleByDirection(this.selectPath.GetDirection(distance));
            this._itemList[i].body.transform.rotation = Quaternion.Euler(0, 0, angle);;
        }
    }

    PathArrowView2d Create(Vector3 pos)
    {
        PathArrowView2d item = null;
        if (this._itemPool.Count > 0)
        {
            item = this._itemPool[0];
            // Takes the view out of the pool so that no view is in both lists at once.
            this._itemPool.Remove(item);
        }
        else
        {
            item = PathArrowView2d.Create(this._level);
        }
        item.transform.position = pos;
        if (!this._itemList.Contains(item))
        {
            this._itemList.Add(item);
        }
        item.gameObject.SetActive(true);
        return item;
    }

    void RemoveToPool(PathArrowView2d view)
    {
        view.gameObject.SetActive(false);
        this._itemList.Remove(view);
        if (!this._itemPool.Contains(view))
        {
            this._itemPool.Add(view);
        }

        // Pooled arrows are parented back under this layer.
        view.transform.parent = this.transform;
    }
}
