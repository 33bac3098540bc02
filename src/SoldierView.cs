/*
 * Draws one soldier from the level model at a given local time. The view stores only an Id. The
 * Model property looks that Id up in the level's soldierDic each time, so a pooled view can be
 * rebound with SetModel alone. Create builds a view from a prefab chosen by level and soldier
 * type. DrawState shows either the living state (HP, buffs, position, direction, attack, heal and
 * walk or idle animation) or death. Subclasses supply the animations through the empty virtual
 * hooks.
 */
using UnityEngine;

public class SoldierView: UnitView
{
    private Vector3 lastFramePosition;

    public SoldierModel Model
    {
        get
        {
            SoldierModel sModel;
            // Returns null and logs an error when the soldier is no longer in the model. DrawState
            // then draws nothing.
            if (levelView.Model.soldierDic.TryGetValue(Id, out sModel))
            {
                return sModel;
            }
            else
            {
                Debug.LogErrorFormat("SoldierView.Model == null: Id {0}", Id);
                return null;
            }
        }
    }

    public static SoldierView Create(LevelView levelView, SoldierModel model)
    {
        // The prefab path is the name from PrefabName plus the type's RootGenId. For level 40 with
        // low memory and RootGenId 3, this is "Soldier/SoldierLow3".
        var res = PrefabName(levelView.Model.data.id) + model.Data.RootGenId;

        var itemPrefab = Main.Instance.Prefabs.GetSoldier(res);
        if (itemPrefab == null)
        {
            Debug.LogErrorFormat("GetSoldier: can't find {0}{1} ({2}) prefab", res, model.Data.RootGenId, model.Data.id);
            // Falls back to the type-1 prefab of the same set.
            itemPrefab = Main.Instance.Prefabs.GetSoldier(PrefabName(levelView.Model.data.id) + "1");
        }
        var obj = Object.Instantiate(itemPrefab);
        obj.name = string.Format("Soldier {0}", model.Id);
        // Parented under the soldier layer.
        obj.transform.SetParent(levelView.Layers.soldier.transform);
        var view = obj.GetComponent<SoldierView>();
		view.levelView = levelView;
        view.SetModel(model);
        return view;

    }

    public static string PrefabName(int levelId)
    {
        // The "Low" prefab set is used only when the player has low memory and the level id is at
        // least 35.
        return "Soldier/Soldier" + (Main.Instance.player.Model.HasLowMemory && levelId >= 35 ? "Low" : string.Empty);
    }

    public void SetModel(SoldierModel nextModel)
    {
        this.Id = nextModel.Id;
        this.gameObject.name = string.Format("Soldier {0}", this.Id);
    }

    public void DrawState(float localTime)
    {
        var model = this.Model;
        if (model == null)
        {
            return;
        }
        this.DrawHP(model.HealthHistory[localTime], model.Data.hp);
        if (model.IsEnabled(localTime))
        {
            // Resets the die-animation finish time to 0 while the soldier is alive.
            // SoldierLayerView only removes views whose finish time is nonzero.
            this.dieAnimationFinishTime = 0;
            this.DrawBuffState(model);
            var pos = model.GetPosition(localTime);
            var dir = model.GetDirection(localTime);
            this.SetPosition(this.levelView.FromModel(pos));
            this.SetDirection(dir, localTime);
            // An inactive body means the soldier was not shown on the previous frame, so the birth
            // is played.
            if (!this.body.activeInHierarchy)
            {
                this.Born(localTime);
            }
            Debug.AssertFormat(this.transform.localPosition != Vector3.zero,
                "Soldier zero pos: time {0}/{1}",
                localTime,
                this.levelView.LocalTime);

            if (!model.IsProcessionMode)
            {
                var attack = model.GetNextAnimation(localTime);
                if (attack != null)
                {
                    this.ShowAttackAnimation(attack);
                }
            }
            var heal = model.GetNextHeal(localTime);
            // float.MaxValue means no heal is due.
            if (heal < float.MaxValue)
            {
                this.Heal(heal);
            }
            // Idle is shown only when the position did not change since the last drawn frame and
            // the soldier is not in procession mode. Moving soldiers and processions play the walk
            // animation.
            if (this.lastFramePosition == this.transform.position && !model.IsProcessionMode)
            {
                this.ShowIdleAnimation(localTime);
            }
            else
            {
                this.ShowWalkAnimation(localTime);
            }
            this.SetFrame(localTime);
            this.lastFramePosition = this.transform.position;
        }
        else
        {
            this.Die(localTime);
        }
    }

    protected virtual void ShowIdleAnimation(float localTime)
    {
    }

    protected virtual void ShowWalkAnimation(float localTime)
    {
    }

    protected virtual void ShowAttackAnimation(GunnerModel.SpellTime attack)
    {
    }

    protected virtual void SetDirection(float angle, float localTime)
    {
        Vector3 vec = Utils2d.CalculateDirectionByAngle(angle);
        // Uses Vector3.back as the up vector, so the body turns in the XY plane toward the
        // direction from the angle.
        this.body.transform.rotation = Quaternion.LookRotation(vec, Vector3.back);
    }

    protected virtual void SetFrame(float localTime)
    {
    }
}
