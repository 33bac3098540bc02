/*
 * Spawns and recycles short visual effects on the level. Each public Create method picks a prefab
 * path and gets an instance from the private Create pool. It then places or parents the instance,
 * starts it at a given time and sometimes plays a sound. The per-frame DrawState advances every
 * live effect with the level's local time and returns to the pool any effect whose body has
 * switched itself off. A view moves between the active list and the pool and is reused by prefab
 * path. Create and most callers read the level view found in Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlowLayerView : MonoBehaviour
{
    /// <summary>
    /// Found in Start from the parent hierarchy; supplies the local clock, model, layers and
    /// coordinate conversions used throughout.
    /// </summary>
    private LevelView _levelView;

    /// <summary>
    /// Effects currently playing, advanced by DrawState; the capacity of 10 is only a starting
    /// size, and both lists grow as needed.
    /// </summary>
    private readonly List<BlowView> _itemList = new List<BlowView>(10);
    /// <summary>
    /// Finished effects kept inactive for reuse; Create matches them by prefabName, so a pooled
    /// view only serves requests for the same prefab path.
    /// </summary>
    private readonly List<BlowView> _itemPool = new List<BlowView>(10);

    #region Mono

    private void Start()
    {
        _levelView = GetComponentInParent<LevelView>();
    }

    #endregion

    #region Public

    public void DrawState()
    {
        // A plain index loop is used because RemoveToPool shrinks the list while it is being
        // walked.
        for (var i = 0; i < _itemList.Count;)
        {
            var item = _itemList[i];
            // BlowView.DrawState returns false once the body is inactive, that is after its
            // animation ended. The index advances only for kept items. When item 2 of 5 is pooled,
            // the former item 3 moves into index 2 and is checked next, so no item is skipped.
            if (item.DrawState(_levelView.LocalTime))
            {
                i++;
                continue;
            }
            RemoveToPool(item);
        }
    }

    public void CreateFog(Vector3 position)
    {
        // Create returns the instance already placed at the position and listed as active;
        // StartBlow then makes its body visible from the current local time.
        var view = Create(position, "FireTrace/Fog");
        if (view != null)
        {
            view.StartBlow(_levelView.LocalTime);
        }
    }

    public void CreateDemolition(Vector3 position)
    {
        var view = Create(position, "FireTrace/Demolition");
        if (view != null)
        {
            view.StartBlow(_levelView.LocalTime);
        }
    }
		

    public void CreateSoldierDeath(Vector3 position)
    {
        var view = Create(position, "FireTrace/DeathGood");
        if (view != null)
        {
            view.StartBlow(_levelView.LocalTime);
        }
        // The death sound plays whether or not an effect view was obtained.
        SoundView.Instance.AllyDeath(_levelView.LocalTime);
    }

    public void CreateEnemyDeath(Vector3 position, float scale)
    {
        // The scale multiplies the whole transform uniformly, so 1.5 gives a localScale of (1.5,
        // 1.5, 1.5); the other callers use the default 1.
        var view = Create(position, "FireTrace/DeathEvil", scale);
        if (view != null)
        {
            view.StartBlow(_levelView.LocalTime);
        }
        SoundView.Instance.EnemyDeath(_levelView.LocalTime);
    }

    public void CreateBalloonDeath(Vector3 position)
    {
        var view = Create(position, "FireTrace/DeathBalloon");
        if (view != null)
        {
            view.StartBlow(_levelView.LocalTime);
        }
        SoundView.Instance.EnemyDeath(_levelView.LocalTime);
    }

    public void CreateSinfulDeath(Vector3 position)
    {
        var view = Create(position, "FireTrace/DeathSinful");
        if (view != null)
        {
            view.StartBlow(_levelView.LocalTime);
        }
        SoundView.Instance.EnemyDeath(_levelView.LocalTime);
    }

    public void CreateArchShield(Transform crystalStaff, float time)
    {
        // Created at the staff's world position, then parented to it so the effect follows the
        // staff; the caller supplies the start time instead of the level's clock.
        var view = Create(crystalStaff.position, "FireTrace/ArchShieldEvil");
        if (view != null)
        {
            view.transform.parent = crystalStaff;
            view.StartBlow(time);
        }
    }

    public void CreateArchSummon(Transform crystalStaff, float time)
    {
        var view = Create(crystalStaff.position, "FireTrace/ArchSummonEvil");
        if (view != null)
        {
            view.transform.parent = crystalStaff;
            view.StartBlow(time);
        }
    }

    public void CreateArchAttack(Transform crystalStaff, float time)
    {
        var view = Create(crystalStaff.position, "FireTrace/ArchAdditive");
        if (view != null)
        {
            view.transform.parent = crystalStaff;
            view.StartBlow(time);
        }
    }

    /// <summary>
    /// Returns the started view so the caller can keep a handle to the effect attached to the
    /// staff.
    /// </summary>
    public BlowView CreatePimpyAttackCristal(Transform crystalStaff, float time)
    {
        var view = Create(crystalStaff.position, "FireTrace/PimpyAddCrystal");
        if (view != null)
        {
            view.transform.parent = crystalStaff;
            view.StartBlow(time);
        }
        return view;
    }

    public BlowView CreatePimpyBoostEnemyCristall(Transform crystalStaff, float time)
    {
        var view = Create(crystalStaff.position, "FireTrace/PimpyCrystal");
        if (view != null)
        {
            view.transform.parent = crystalStaff;
            view.StartBlow(time);
        }
        return view;
    }

    public void CreateHeroHeal(Vector3 position)
    {
        var view = Create(position, "FireTrace/ErelimHeal");
        if (view != null)
        {
            view.StartBlow(_levelView.LocalTime);
        }
        SoundView.Instance.Heal(_levelView.LocalTime);
    }

    public void CreateSoldierHeal(Vector3 position)
    {
        var view = Create(position, "FireTrace/CureGood");
        if (view != null)
        {
            view.StartBlow(_levelView.LocalTime);
        }
        SoundView.Instance.Heal(_levelView.LocalTime);
    }

    public void CreateEnemyHeal(Vector3 position)
    {
        var view = Create(position, "FireTrace/CureEvil");
        if (view != null)
        {
            view.StartBlow(_levelView.LocalTime);
        }
    }

    public void CreateSoldierSummon(Vector3 position, float time)
    {
        var view = Create(position, "FireTrace/SummonGood");
        if (view != null)
        {
            view.StartBlow(time);
        }
    }

    public void CreateHeroSummon(Transform hero, float time)
    {
        var view = Create(hero.position, "FireTrace/BorgiaSummon");
        if (view != null)
        {
            // Started first, then reparented to the hero and moved to its local origin with a
            // small z offset. This overrides the world position set by Create, so the effect
            // tracks the hero.
            view.StartBlow(time);
            view.transform.parent = hero;
            view.transform.localPosition = new Vector3(0, 0, -0.001f);
        }
    }

    public void CreatePimpyBoostAlly(Vector3 position, float time)
    {
        var view = Create(position, "FireTrace/PimpyCureGood");
        if (view != null)
        {
            view.StartBlow(time);
        }
    }

    public void CreatePimpyBoostEnemy(Vector3 position, float time)
    {
        var view = Create(position, "FireTrace/PimpyCureEvil");
        if (view != null)
        {
            view.StartBlow(time);
        }
    }

    public void CreateHeroLevelUp(Transform hero)
    {
        // Bypasses the pool. The prefab is instantiated directly under the default layer and is
        // not added to the active list, so DrawState never touches it. It is destroyed after 1.5
        // seconds.
        var bodyPrefab = Main.Instance.Prefabs.GetFiretrace("FireTrace/LvlUp");
        var go = Instantiate(bodyPrefab);
        go.transform.SetParent(_levelView.Layers.defaults);
        go.transform.position = hero.position;
        Destroy(go, 1.5f);
    }

    public void CreateEnemySummon(Vector3 position, float time)
    {
        var view = Create(position, "FireTrace/SummonEvil");
        if (view != null)
        {
            view.StartBlow(time);
        }
    }

    public void CreatePhoenix(Vector3 position, float time)
    {
        var view = Create(position, "FireTrace/Phoenix");
        if (view != null)
        {
            view.StartBlow(time);
        }
    }

    public void CreateHolyBlow(Vector3 position, float time)
    {
        var view = Create(position, "FireTrace/HolyBlow");
        if (view != null)
        {
            view.StartBlow(time);
        }
    }

    public void CreateSpell(Vector3 position, float time)
    {
        var view = Create(position, "FireTrace/ErelimGood");
        if (view != null)
        {
            view.StartBlow(time);
        }
    }
		
    public void CreateArchangel(AbilityModel ability)
    {
        // The ability position is in model coordinates and is converted to scene space before
        // placement.
        var position = _levelView.FromModel(ability.position);
        var view = Create(position, "FireTrace/Archangel");
        if (view != null)
        {
            view.StartBlow(ability.fireTime);
        }

        // Adds a stars effect on each target found in the ability's area, attached to the target's
        // view; targets without a view in the unit layer are skipped.
        foreach (var enemy in ability.GetTargetInArea(this._levelView.Model))
        {
            var enemyView = this._levelView.Layers.GetUnitView(enemy.Id);
            if (enemyView == null)
            {
                continue;
            }
            var starsView = Create(enemyView.transform.position, "FireTrace/Stars2");
            if (starsView != null)
            {
                starsView.StartBlow(ability.fireTime);
                starsView.transform.parent = enemyView.transform;
                starsView.transform.localPosition = new Vector3(0, 0, -0.001f);
            }
        }
    }

    public void CreateBooze(AbilityModel ability)
    {
        var position = _levelView.FromModel(ability.position);
        var view = Create(position, "FireTrace/BoozeBoom");
        if (view != null)
        {
            view.StartBlow(ability.fireTime);
        }
    }

    public void CreateHeroBoostUnit(Transform hero, float time)
    {
        var view = Create(hero.position, "FireTrace/BorgiaBless");
        if (view != null)
        {
            view.StartBlow(time);
            view.transform.parent = hero;
            view.transform.localPosition = new Vector3(0, 0, -0.001f);
        }
    }

    public void CreateHeroBoostTower(Transform hero, float time)
    {
        var view = Create(hero.position, "FireTrace/BorgiaBoostTower");
        if (view != null)
        {
            view.StartBlow(time);
            view.transform.parent = hero;
            view.transform.localPosition = new Vector3(0, 0, -0.001f);
        }
    }

    public BuffView2d CreatePoison(UnitView unit)
    {
        BuffView2d view = null;
        // Enemy units get one prefab and all other units another. The as-cast yields null when the
        // component is not a BuffView2d. Such a view is already in the active list with its body
        // inactive, so the next DrawState returns it to the pool.
        if (unit is EnemyView)
        {
            view = Create(unit.transform.position, "FireTrace/PoisonEvil") as BuffView2d;
        }
        else
        {
            view = Create(unit.transform.position, "FireTrace/PoisonGood") as BuffView2d;
        }
        if (view == null)
        {
            return null;
        }

        view.transform.parent = unit.transform;
        view.transform.localPosition = new Vector3(0, 0, -0.001f);
        view.StartBlow(_levelView.LocalTime);

        return view;
    }

    public BuffView2d CreateShield(UnitView unit)
    {
        BuffView2d view = null;
        if (unit is EnemyView)
        {
            view = Create(unit.transform.position, "FireTrace/ShieldEvil") as BuffView2d;
        }
        else
        {
            view = Create(unit.transform.position, "FireTrace/ShieldGood") as BuffView2d;
            // The heal sound plays only for non-enemy units, and before the null check, so it
            // plays even if no view results.
            SoundView.Instance.Heal(_levelView.LocalTime);
        }
        if (view == null)
        {
            return null;
        }

        view.transform.parent = unit.transform;
        view.transform.localPosition = new Vector3(0, 0, -0.001f);
        view.StartBlow(_levelView.LocalTime);

        return view;
    }

    public BlowView CreateBoost(UnitView unit)
    {
        BlowView view = null;

        // Enemy units play the boost sound, and both sides pick a prefab path by the current
        // hero's type. With no hero, or a hero of any other type, the default path for that side
        // is kept.
        if (unit is EnemyView)
        {
            SoundView.Instance.EnemyBoost(_levelView.LocalTime);

            var name = "FireTrace/BoostEvil";
            // The hero is looked up at the current local time.
            var hero = _levelView.Model.GetHero(_levelView.LocalTime);

            if (hero != null)
            {
                if (hero.data.id == HeroTypeData.Pimpy)
                    name = "FireTrace/BoostEvil2";
                else if (hero.data.id == HeroTypeData.Esmeralda)
                    name = "FireTrace/EsmeraldaDebuff";
            }
            view = Create(unit.transform.position, name);
        }
        else
        {
            var name = "FireTrace/BoostGood";
            var hero = _levelView.Model.GetHero(_levelView.LocalTime);

            if (hero != null)
            {
                if (hero.data.id == HeroTypeData.Mad_O_Shon)
                    name = "FireTrace/BoostGood2";
                else if (hero.data.id == HeroTypeData.Pimpy)
                    name = "FireTrace/BoostGood3";
            }
            view = Create(unit.transform.position, name);
        }
        if (view == null)
        {
            return null;
        }

        view.transform.parent = unit.transform;
        // Boost, slow, stun and balloon-aura effects use a +0.01 z offset, while the other unit
        // overlays use -0.001, so the two groups sit on opposite sides of the unit along z.
        view.transform.localPosition = new Vector3(0, 0, +0.01f);
        view.StartBlow(_levelView.LocalTime);

        return view;
    }

    public BuffView2d CreateSlow(UnitView unit)
    {
        BuffView2d view = null;
        // Only enemy units get this effect; for any other unit the view stays null and the method
        // returns null without creating anything.
        if (unit is EnemyView)
        {
            view = Create(unit.transform.position, "FireTrace/SlowEvil") as BuffView2d;
        }
        if (view == null)
        {
            return null;
        }

        view.transform.parent = unit.transform;
        view.transform.localPosition = new Vector3(0, 0, +0.01f);
        view.StartBlow(_levelView.LocalTime);

        return view;
    }
    public BuffView2d CreateStun(UnitView unit)
    {
        BuffView2d view = null;
        if (unit is EnemyView)
        {
            view = Create(unit.transform.position, "FireTrace/StunEvil") as BuffView2d;
        }
        if (view == null)
        {
            return null;
        }

        view.transform.parent = unit.transform;
        view.transform.localPosition = new Vector3(0, 0, +0.01f);
        view.StartBlow(_levelView.LocalTime);

        return view;
    }

    public BuffView2d CreateBalloonAura(UnitView unit)
    {
        var view = Create(unit.transform.position, "FireTrace/BoostBalloon") as BuffView2d;
        if (view == null)
        {
            return null;
        }

        view.transform.parent = unit.transform;
        view.transform.localPosition = new Vector3(0, 0, +0.01f);
        view.StartBlow(_levelView.LocalTime);

        return view;
    }

    public void CreateFireTrace(FireTraceModel model, Vector3 position, string targetId)
    {
        // The gunner's view supplies both prefab names, so when the gunner has no view in the unit
        // layer no effect is shown.
        var gunnerView = _levelView.Layers.GetUnitView(model.gunner.Id);
        if (gunnerView == null)
        {
            return;
        }
        var prefabName = gunnerView.GetExplode(model);
        // An empty or null name from GetExplode skips the primary effect but still allows the
        // secondary one.
        if (!string.IsNullOrEmpty(prefabName))
        {
            var view = Create(position, prefabName);
            if (view != null)
            {
                // The primary effect gets the ability radius, which the base BlowView.SetFrame
                // uses to size it, and the target id.
                view.radius = model.Ability.Radius;
                view.targetId = targetId;
                view.StartBlow(this._levelView.LocalTime);
            }
        }

        prefabName = gunnerView.GetSecondaryExplode(model);
        if (!string.IsNullOrEmpty(prefabName))
        {
            // The scene position is converted back to model space to search for targets around the
            // impact point at the current time.
            var gunnerPosition = _levelView.ToModel(position);
            foreach (var enemy in model.Ability.GetTargetInArea(this._levelView.Model, _levelView.LocalTime, gunnerPosition))
            {
                var enemyView = this._levelView.Layers.GetUnitView(enemy.Id);
                if (enemyView == null)
                {
                    continue;
                }
                var view = Create(enemyView.transform.position, prefabName);
                view.StartBlow(this._levelView.LocalTime);
                view.transform.parent = enemyView.transform;
                view.transform.localPosition = new Vector3(0, 0, -0.001f);
            }
        }
    }

    #endregion

    #region Private

    /// <summary>
    /// Пул.
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="prefabName"></param>
    /// <param name="scale"></param>
    private BlowView Create(Vector3 pos, string prefabName, float scale = 1f)
    {
        BlowView newView = null;
        // Takes the first pooled view with the same prefab path; the scan is linear in the pool
        // size.
        foreach (var item in _itemPool)
        {
            if (item.prefabName == prefabName)
            {
                newView = item;
                break;
            }
        }
        // With no match, a new instance is built and its GameObject is named after the prefab
        // path. A pooled match is removed from the pool instead, so it is not handed out twice.
        if (newView == null)
        {
            newView = BlowView.Create(_levelView, prefabName);
            newView.name = prefabName;
        }
        else
        {
            _itemPool.Remove(newView);
        }

        newView.transform.position = pos;
        // The scale is reset on every call, so a reused view never keeps the scale of its previous
        // use; the default 1 gives (1, 1, 1).
        newView.transform.localScale = Vector3.one * scale;

        // The Contains guard keeps the active list free of duplicates.
        if (!_itemList.Contains(newView))
        {
            _itemList.Add(newView);
        }
        return newView;
    }

    public void RemoveToPool(BlowView view)
    {
        // Being public, this also lets callers that hold a returned view retire it before its
        // animation ends.
        _itemList.Remove(view);
        if (!_itemPool.Contains(view))
        {
            _itemPool.Add(view);
        }
        // Reparenting to this layer detaches effects that were attached to units or staffs, so
        // they stay with the pool instead of with those objects. Hiding the body makes DrawState
        // treat the view as finished.
        view.transform.parent = this.transform;
        view.body.SetActive(false);
    }

    #endregion
}
