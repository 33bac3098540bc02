/*
 * Draws one tower placed on a cell, reading its state from the cell's model at a local time.
 * Create instantiates the prefab for the tower's root type under the tower layer, places it on the
 * cell, and attaches a TowerStageView. DrawState picks the tower from CellView.model each frame,
 * so the view follows whatever tower the cell holds. It hides the body when there is none or it is
 * disabled, and otherwise drives rotation, boost, attack, idle animation and stage display.
 * Subclasses fill in the empty virtual animation hooks.
 */
using UnityEngine;

public class TowerView: GunnerView
{
    TowerStageView _stageView;
    public const string PrefabName = "Tower/Tower";

    public CellView CellView
    {
        get;
        protected set;
    }

    public static TowerView Create(CellView cellView, TowerModel model)
    {
        var result = Create(cellView, model.data);
        result.name = string.Format("Tower {0}", model.Id);
        return result;
    }

    public static TowerView Create(CellView cellView, TowerTypeData data, float alpha = 1f)
    {
        var itemPrefab = Main.Instance.Prefabs.GetTower(PrefabName + data.rootGenId);
        if (itemPrefab == null)
        {
            // Falls back to the "Tower/TowerTest" prefab when the type has no prefab of its own.
            itemPrefab = Main.Instance.Prefabs.GetTower("Tower/TowerTest");
        }
        var obj = Object.Instantiate(itemPrefab);
        obj.transform.SetParent(cellView.levelView.Layers.tower.transform);
        
        var position = cellView.transform.localPosition;
        // Depth follows the vertical position: a y of 250 gives a z of 2.5.
        position.z = position.y / 100f;
        obj.transform.localPosition = position;
        obj.transform.Find("Body").gameObject.SetActive(true);

        var view = obj.GetComponent<TowerView>();
        view.CellView = cellView;
        view.levelView = cellView.levelView;
        view._stageView = TowerStageView.Create(view.transform);
        return view;
    }

    public void DrawState(float localTime)
    {
        TowerModel tower = this.CellView.model[localTime];
        if (tower == null)
        {
            this.body.SetActive(false);
            return;
        }
        bool show = tower.IsEnabled(localTime);
        if (show)
        {
            this.SetDirection(tower.AngleHistory[localTime], localTime);
        }
        // Checks the body's state from the previous call, since SetActive(show) runs last. A tower
        // enabled this frame animates from the next call, and a newly disabled one gets one final
        // update.
        if (this.body.activeInHierarchy)
        {
            tower.Boost(localTime);
            var attack = tower.GetNextAnimation(localTime);
            if (attack != null)
            {
                this.ShowAttackAnimation(attack);
            }
            this.ShowIdleAnimation(localTime);
            this.SetFrame(localTime);
            this._stageView.DrawState(tower.stageNum);
        }
        this.body.SetActive(show);
    }

    protected virtual void ShowBirthAnimation(bool show, float localTime)
    {
    }

    protected virtual void ShowIdleAnimation(float localTime)
    {
    }

    protected virtual void ShowAttackAnimation(GunnerModel.SpellTime attack)
    {
    }

    protected virtual void SetDirection(float angle, float localTime)
    {
        // Subtracts 180 degrees and turns about Vector3.back, so an angle of 180 gives no
        // rotation.
        this.transform.rotation = Quaternion.AngleAxis(angle - 180, Vector3.back);
    }

    protected virtual void SetFrame(float localTime)
    {
    }
}
