/*
 * Models a tower built on a cell. It is active from birthTime until removeTime, its stage scales
 * damage and cooldown, and it owns the soldiers it spawns. Spawning is driven by soldierTime:
 * SpawnSoldier acts once that time is reached and then recomputes it. UpdateSoldierTime also
 * lowers the level's nextTowerSpawn, so the level knows when to check again. Soldier deaths call
 * back into UpdateSoldierTime through SoldierModel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TowerModel : GunnerModel
{
	public readonly CellModel cell;
	public readonly float birthTime;
	public float removeTime;
	public readonly TowerTypeData data;
	public readonly int stageNum;
	public bool isEnabled;
	/// <summary>
	/// Soldiers owned by this tower; entries are kept after death and reused by
	/// SoldierModel.CreateSoldier.
	/// </summary>
	public readonly List<SoldierModel> sordierList = new List<SoldierModel>(1);
	/// <summary>
	/// Squared rally radius, for comparing against squared distances.
	/// </summary>
	public readonly float soldierRange2;
	public float soldierTime;

	public TowerModel(float time, CellModel buildPlace, TowerTypeData towerType, LevelModel level, int newPhase)
	{
		// Ids come from the number of towers already built, so the third tower is t_2.
		Id = "t_" + level.towerList.Count;
		cell = buildPlace;
		birthTime = time;
		removeTime = float.MaxValue;
		data = towerType;
		stageNum = newPhase;
		LevelModel = level;
		soldierRange2 = data.radiusRally*data.radiusRally;
		// LevelModel must be set first, because this lowers the level's next spawn time.
		UpdateSoldierTime(time);
		ClearCooldownAbility(birthTime);
		isEnabled = true;
	}

	public TowerModel(TowerModelReplay replay, LevelModel level)
		: base(replay)
	{
		LevelModel = level;
		cell = LevelModel.cellList[replay.cell];
		birthTime = replay.birthTime;
		removeTime = replay.removeTime;
		data = TowerTypeData.itemDic[replay.dataType];
		stageNum = replay.stageNum;
	}

	public override List<AbilityData> AbilityList
	{
		get { return data.abilityList; }
	}

	public override List<TagTypeData> TagList
	{
		get { return data.tagList; }
	}

	/// <summary>
	/// A tower never moves, so every time gives its cell position.
	/// </summary>
	public override Vector3 GetPosition(float time)
	{
		return CurrentPosition;
	}

	public override IEnumerable<UnitModel> TargetAllyList
	{
		get
		{
			foreach (var item in LevelModel.heroList)
			{
				if (item.IsNowEnabled) yield return item;
			}
			foreach (var item in LevelModel.soldierDic.Values)
			{
				if (item.IsNowEnabled) yield return item;
			}
		}
	}

	public override IEnumerable<UnitModel> TargetEnemyList
	{
		get
		{
			foreach (var item in LevelModel.enemyDic.Values)
			{
				if (item.IsNowEnabled) yield return item;
			}
		}
	}

	public override Vector3 CurrentPosition
	{
		get { return cell.position; }
	}

	// Debug
	public override string ToString()
	{
		return string.Format("pos {0} [{1}:{2}]", cell, birthTime, removeTime);
	}

	public bool IsEnabled(float time)
	{
		// The span is half-open: a tower removed at 50 is disabled at 50.
		return time >= birthTime && time < removeTime;
	}

	//Boosts
	public override float GetDamageBoost(float time)
	{
		return base.GetDamageBoost(time) * data.stageData.GetDamageMod(stageNum);
	}
	public override float GetCooldownBoost(float time)
	{
		return base.GetCooldownBoost(time) * data.stageData.GetCooldownMod(stageNum);
	}

	public void UpdateState(float time)
	{
		isEnabled = time >= birthTime && time < removeTime;
	}

	public bool SpawnSoldier(float time)
	{
		// Spawns only when due and when the spawn ability allows at least one soldier.
		if (time < soldierTime)
			return false;
		if(AbilitySpawn.SpawnCount <= 0)
			return false;
		SoldierModel.CreateSoldier(this, time);
		UpdateSoldierTime(time);
		return true;
	}

	public void UpdateSoldierTime(float time)
	{
		if (AbilitySpawn == null)
		{
			soldierTime = float.MaxValue;
		}
		else if (sordierList.Count < AbilitySpawn.SpawnCount)
		{
			// While the tower has fewer soldiers than its spawn count, the next one is due from
			// the tower's birth time.
			soldierTime = birthTime;
		}
		else
		{
			soldierTime = float.MaxValue;
			// Otherwise the next spawn is the earliest death plus the spawn interval among dead
			// soldiers of the spawn type: deaths at 40 and 55 with interval 10 give 50. Living
			// soldiers (death float.MaxValue) are skipped, and if none are dead the time stays
			// float.MaxValue.
			foreach (var soldier in sordierList)
			{
				if (soldier.Data.id != AbilitySpawn.SpawnId)
					continue;
				var deathTime = soldier.LastDeathTime;
				if (deathTime >= float.MaxValue)
					continue;
				if (soldierTime > deathTime + AbilitySpawn.SpawnInterval)
					soldierTime = deathTime + AbilitySpawn.SpawnInterval;
			}
		}
		// The level's next spawn check only moves earlier here.
		if (soldierTime < LevelModel.nextTowerSpawn)
			LevelModel.nextTowerSpawn = soldierTime;
	}

	public TowerModelReplay Serialize()
	{
		var replay = new TowerModelReplay
		{
			id = Id,
			cell = LevelModel.cellList.IndexOf(cell),
			birthTime = birthTime,
			removeTime = removeTime,
			dataType = data.Id,
			stageNum = stageNum
		};
		// Gunner fields are added by the base serializer.
		replay = (TowerModelReplay)SerializeGunner(replay);
		return replay;	
	}
}
