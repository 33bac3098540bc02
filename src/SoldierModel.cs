/*
 * Models a melee unit whose whole life is kept as timelines, so any moment can be queried by time.
 * The paired birth and death lists give its enabled spans, HealthHistory holds its hit points and
 * PositionHistory its movement. A unit either belongs to a tower, which respawns it and gives it a
 * rally point, or is free and spawned from an ability at a point. Both static CreateSoldier
 * methods reuse a disabled unit of the right type before making a new one, and Fire starts each
 * life. Fight, movement and death methods append to the timelines and move the level's next-event
 * times earlier when needed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SoldierModel : UnitModel
{
	/// <summary>
	/// Birth and death lists grow in pairs: Fire appends a birth and a float.MaxValue death, and
	/// UpdateDeath only rewrites the last death, so index i of both lists describes one life.
	/// </summary>
	private readonly List<float> _birthTime = new List<float>(3);
	private readonly List<float> _deathTime = new List<float>(3);
	public readonly TowerModel Tower;
	public readonly SoldierTypeData Data;
	public readonly TargetModel PositionHistory;
	/// <summary>
	/// Offset from the tower's rally point, set once from the unit's spawn slot; zero for free
	/// units.
	/// </summary>
	private readonly Vector3 _shiftBackPoint;
	private bool _isProcessionMode;

	public EnemyModel CurrentFight;

	/// <summary>
	/// Wild soldier
	/// </summary>
	/// <param name="newId"></param>
	/// <param name="soldierType"></param>
	/// <param name="level"></param>
	private SoldierModel(string newId, SoldierTypeData soldierType, LevelModel level)
	{
		Id = newId;
		// With no tower, MoveBack does nothing for this unit and IsNearPoint is always true.
		Tower = null;
		Data = soldierType;
		LevelModel = level;
		Debug.AssertFormat(Data.hp > 0, "soldier {0} hp=={1} !", Data.id, Data.hp);
		Debug.AssertFormat(Data.speed >= 1f, "soldier {0} speed=={1} !", Data.id, Data.speed);
		HealthHistory = new HitPointModel(Data.hp, 0);
		PositionHistory = new TargetModel(Data.speed);
		_shiftBackPoint = Vector3.zero;
	}

	public SoldierModel(SoldierModelReplay replay, LevelModel level)
		: base(replay)
	{
		_birthTime.AddRange(replay.birthTime);
		_deathTime.AddRange(replay.deathTime);
		if (replay.tower >= 0)
		{
			Tower = level.towerList[replay.tower];
		}
		Data = SoldierTypeData.SoldierTypeDic[replay.data];
		Id = replay.id;
		PositionHistory = new TargetModel(replay.positionHistory);
	}

	/// <summary>
	/// Fire at Enemy and return
	/// </summary>
	/// <param name="armyOwner"></param>
	/// <param name="soldierType"></param>
	private SoldierModel(TowerModel armyOwner, SoldierTypeData soldierType)
	{
		// The id uses the tower's list size before this unit is added, so the first unit of tower
		// t_0 is s_t_0_0.
		Id = "s_" + armyOwner.Id + "_" + armyOwner.sordierList.Count;
		Tower = armyOwner;
		Data = soldierType;
		LevelModel = armyOwner.LevelModel;
		Debug.AssertFormat(Data.hp > 0, "soldier {0} hp=={1} !", Data.id, Data.hp);
		Debug.AssertFormat(Data.speed >= 1f, "soldier {0} speed=={1} !", Data.id, Data.speed);
		HealthHistory = new HitPointModel(Data.hp, 0);
		PositionHistory = new TargetModel(Data.speed);
		// The slot index is the list count, so units spread around the rally point in the order
		// they are created.
		_shiftBackPoint = GetShift(Tower.AbilitySpawn, Tower.sordierList.Count);
	}

	public Vector3 BackPoint
	{
		// Free units treat their current position as home.
		get	{ return Tower == null ? Position : Tower.cell.soldierPoint; }
	}

	public bool InFight
	{
		get { return CurrentFight != null; }
	}

	public override bool IsProcessionMode
	{
		get { return _isProcessionMode;}
	}

	public static void CreateSoldier(LevelModel level, AbilityData ability, float birthTime, Vector3 pos)
	{
		SoldierTypeData type;
		if(SoldierTypeData.SoldierTypeDic.TryGetValue(ability.SpawnId, out type) == false)
		{
			Debug.LogErrorFormat("AbilitySpawn {0}: can't find type {1}", ability.index, ability.SpawnId);
			return;
		}
		// count is both the slot index for GetShift and the number spawned so far; spawning stops
		// once it reaches TargetCount.
		var count = 0;
		// Reuse dead soldiers
		foreach (var item in level.soldierDic.Values)
		{
			// Only disabled free units of the same type are reused, each taking the next slot.
			if(item.Tower != null) 
				continue;
			if (item.Data.id != type.id)
				continue;
			if (!item.IsNowEnabled)
			{
				item.Fire(birthTime, pos + item.GetShift(ability, count));
				// A positive spawn duration schedules the end of this life straight away.
				if (ability.DirationSpawn > 0)
					item.KillByTime(birthTime + ability.DirationSpawn);
				count ++;
				if (count >= ability.TargetCount)
					return;
			}
		}
		// Create new soldier
		const string oldName = "s_{0}";
		var num = 0;
		// Names use the whole seconds of level time, with a counter on clashes: at time 12.7 the
		// names are s_12, then s_12-1, then s_12-2. num is not reset between iterations, so later
		// units continue the sequence.
		var name = string.Format(oldName, (int)level.localTime);
		for (; count < ability.TargetCount; count++)
		{
			while (level.soldierDic.ContainsKey(name))
			{
				num++;
				name = string.Format("s_{0}-{1}", (int)level.localTime, num);
			}
			var item = new SoldierModel(name, type, level);
			level.soldierDic.Add(item.Id, item);
			item.Fire(birthTime, pos + item.GetShift(ability, count));
			if (ability.DirationSpawn > 0)
				item.KillByTime(birthTime + ability.DirationSpawn);
		}
	}

	public static SoldierModel CreateSoldier(TowerModel tower, float birthTime)
	{
		SoldierModel soldier = null;
		// lastBirth holds the smallest death time seen so far, so the loop picks the disabled unit
		// of the spawn type that died earliest.
		var lastBirth = float.MaxValue;
		foreach (var item in tower.sordierList)
		{
			if (item.Data.id != tower.AbilitySpawn.SpawnId) 
				continue;
			if (item.IsNowEnabled)  //Try reuse dead soldier
				continue;
			var lastDead = item.LastDeathTime;
			if (lastDead >= lastBirth) 
				continue;
			soldier = item;
			lastBirth = lastDead;
		}
		if (soldier == null)
		{
			var type = SoldierTypeData.SoldierTypeDic[tower.AbilitySpawn.SpawnId];
			soldier = new SoldierModel(tower, type);
			tower.sordierList.Add(soldier);
			tower.LevelModel.soldierDic.Add(soldier.Id, soldier);
		}
		// Every life starts at the tower's cell, not at the rally point.
		soldier.Fire(birthTime, tower.CurrentPosition);
		return soldier;
	}

	private void Fire(float time, Vector3 pos)
	{
		_birthTime.Add(time);
		ClearCooldownAbility(time);
		// Health is restored by an impulse of full hp, and regeneration restarts at this time.
		HealthHistory.AppendShortImpulse(time, Data.hp);
		HealthHistory.AddRate(time, Data.hpregen);
		PositionHistory.Set(time, pos);
		Position = pos;
		NextMove = PositionHistory.LastTime;
		// Paired death entry; float.MaxValue means alive until UpdateDeath lowers it.
		_deathTime.Add(float.MaxValue);
		IsNowEnabled = true;
		NextSpawn = AbilitySpawn != null ? time + AbilitySpawn.SpawnInterval : float.MaxValue;
		ResetBuff(time);
		// Drops any fight left from the previous life and releases that enemy.
		WinFight(time);
		// Moves the level's next fight check earlier if this unit's next move comes sooner.
		if(NextMove < LevelModel.nextFightTime)
			LevelModel.nextFightTime = NextMove;
	}

	public void UpdateState(float time)
	{
		var wasEnabled = IsNowEnabled;
		Health = HealthHistory[time];
		IsNowEnabled = IsEnabled(time);
		// Position is only sampled while enabled, or on the step where the unit turns off, so a
		// dead unit keeps its last position.
		if(IsNowEnabled || wasEnabled)
			Position = PositionHistory[time];
	}

	public void MoveBackAndWait(float time)
	{
		if (IsNearPoint)
		{
			// Already home, so the next decision is put off by ten seconds.
			NextMove = time + 10f;
			return;
		}
		MoveBack(time);
	}

	public void MoveBack(float time)
	{
		if (Tower == null)
			return;
		var pos = BackPoint + _shiftBackPoint;
		Rotate(time, pos - CurrentPosition);
		PositionHistory.Move(time, pos);
		NextMove = PositionHistory.LastTime;
		// When the recorded path ends before time, for example after Move ignored a step shorter
		// than its minimum distance, the state is refreshed at once.
		if (NextMove < time)
			UpdateState(time);
	}

	public void MoveProcession(PathData path)
	{
		// Walks the path backwards from its second-to-last point, each leg starting when the
		// previous one ends, then ends the unit's life on arrival.
		for(var index = path.pointList.Count - 2; index>=0; index--)
		{
			Rotate(PositionHistory.LastTime, path.pointList[index] - PositionHistory.LastPos);
			PositionHistory.Move(PositionHistory.LastTime, path.pointList[index]);
		}
		_isProcessionMode = true;
		KillByTime(PositionHistory.LastTime);
	}

	public void MoveToMelee(float time, EnemyModel enemy)
	{
		// Stops half a cell width short of the enemy. At half width 50 and distance 200, the shift
		// is scaled by 150/200 and the unit moves 150; within 50 it does not move.
		int halfWidth = ControlData.instance.cellSize.width / 2;
		var shift = enemy.Position - CurrentPosition;
		var t = shift.sqrMagnitude;
		if (t < halfWidth * halfWidth)
			return;
		Rotate(time, shift);
		var mag = shift.magnitude;
		shift *= (mag - halfWidth) / mag;
		PositionHistory.Move(time, CurrentPosition + shift);
		NextMove = PositionHistory.LastTime;
	}

	protected override void AppendSlow(float start, float finish, float percent)
	{
		// Slows above 100 percent are capped, so the speed TargetModel computes from 100 minus the
		// percent is at least zero.
		if(percent >= 100)
			PositionHistory.AppendSlow(start, finish, 100, Data.speed);
		else
			PositionHistory.AppendSlow(start, finish, percent, Data.speed);
	}

	public void StayAndFight(float start, float fight, float finish, EnemyModel enemy)
	{
		// Regeneration is cut for the fight window, and the first enemy stays the current fight.
		UnderFire(start, finish);
		if (CurrentFight == null)
			CurrentFight = enemy;
		// The unit is held in place until finish only when the fight lasts past the fight time.
		if(finish > fight)
			PositionHistory.HoldPos(finish);
		NextMove = finish;
	}

	public override void UnderFire(float start, float finish)
	{
		if (Data.hpregen > 0)
			HealthHistory.CutRegenerate(start, finish, Data.hpregen);
	}

	public void WinFight(float time)
	{
		if (CurrentFight == null) 
			return;
		// The enemy's attacker slot is cleared only if it points at this unit.
		if(CurrentFight.CurrentAttackerId == Id)
			CurrentFight.CurrentAttackerId = string.Empty;
		CurrentFight = null;
		NextMove = time;
	}

	internal override bool UpdateDeath(bool needSpawn)
	{
		// Death is looked up from the start of the current life.
		var deathTime = HealthHistory.DeathTime(LastBirthTime);
		if (deathTime <= LastBirthTime)  //NEVER DIED
			return false;
		// A recorded death only ever moves earlier; a later or equal result leaves the state
		// unchanged and returns false.
		if (LastDeathTime <= deathTime)  //NO CHANGED
			return false;
		WinFight(deathTime);
		// Any remaining health rate is cancelled at the death time, so the health curve stops
		// changing after death.
		if (!HealthHistory.IsStable(float.MaxValue))
		{
			var rate = HealthHistory.GetRate(float.MaxValue);
			HealthHistory.AddRate(deathTime, -rate);
		}
		IsNowEnabled = !needSpawn;
		LastDeathTime = deathTime;
		// A respawn is requested only when needSpawn is set and the spawn ability allows death
		// spawns; a tower also reschedules its next soldier.
		NeedDeathSpawn = needSpawn && AbilitySpawn != null && AbilitySpawn.CanDeathSpawn;
		if (needSpawn && Tower != null)
			Tower.UpdateSoldierTime(deathTime);
		if (NeedDeathSpawn)
		{
			if(deathTime < LevelModel.nextSoldierSpawn)
				LevelModel.nextSoldierSpawn = deathTime;
			NextSpawn = deathTime;
		}
		return true;
	}

	/// <summary>
	/// Drains health faster than regeneration from time and adds a hit larger than max health, so
	/// death lands at time. The death is then recorded without a respawn.
	/// </summary>
	public void KillByTime(float time)
	{
		//Мочим вояку
		HealthHistory.AddRate(time, -1 - Data.hpregen);
		HealthHistory.AppendShortImpulse(time, -HealthHistory.maxValue - 1);
		UpdateDeath(false);
		NeedDeathSpawn = false;
	}

	//Boosts
	public override float GetDamageBoost(float time)
	{
		var result = base.GetDamageBoost(time);
		// Tower units also get the tower stage's damage multiplier; free units use the base boost
		// only.
		if (Tower != null)
			result *= Tower.data.stageData.GetDamageMod(Tower.stageNum);
		return result;
	}
	public override float GetCooldownBoost(float time)
	{
		var result = base.GetCooldownBoost(time);
		if (Tower != null)
			result *= Tower.data.stageData.GetCooldownMod(Tower.stageNum);
		return result;
	}

	public override float GetDeathTime(float time)
	{
		return HealthHistory.DeathTime(time);
	}

	//Moves
	public override Vector3 GetPosition(float time)
	{
		return PositionHistory[time];
	}

	public float GetDirection(float time)
	{
		return AngleHistory[time];
	}

	public bool IsEnabled(float time)
	{
		// Finds the latest birth not after time, then checks it against its paired death. With
		// births [0, 30] and deaths [20, MaxValue], time 25 falls back to life 0 and is disabled,
		// while time 35 is enabled.
		var i = _birthTime.Count - 1;
		for (; i > 0 && _birthTime[i] > time; i--)
		{ }
		if (_birthTime[i] > time)
			return false;
		return time < _deathTime[i];
	}

	//Overrides
	public override List<AbilityData> AbilityList
	{
		get { return Data.abilityList; }
	}

	public override ResistTypeData Resist
	{
		// Only the first resist entry is used.
		get { return Data.resistList[0]; }
	}

	public override List<TagTypeData> TagList
	{
		get { return Data.tagList; }
	}

	public override IEnumerable<UnitModel> TargetAllyList
	{
		get
		{
			// Lazily yields enabled heroes, then enabled soldiers including this one; the level
			// collections are read at enumeration time.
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

	public float LastBirthTime
	{
		get { return _birthTime[_birthTime.Count-1]; }
	}

	public float LastDeathTime
	{
		get { return _deathTime[_deathTime.Count - 1]; }
		// Rewrites only the current life's death.
		private set {_deathTime[_deathTime.Count - 1] = value; }
	}

	public bool IsNearPoint
	{
		get
		{
			if (Tower == null)
				return true;
			return (Tower.cell.soldierPoint + _shiftBackPoint - Position).sqrMagnitude < 0.001f;
		}
	}

	public bool InRadiusRange(EnemyModel enemy)
	{
		// Range is measured from the home point, not the current position, against the squared
		// focus radius.
		var d = (BackPoint - enemy.Position).sqrMagnitude;
		return d <= Data.radiusFocus2;
	}
	private Vector3 GetShift(AbilityData ability, int index)
	{
		// Slots are spread evenly on a circle of radius distanceToFlag, rotating around the z
		// axis: with three spawns, slot 1 sits at 120 degrees. A single spawn gets no offset.
		if (ability.SpawnCount > 1)
		{
			var angle = 360f * index / ability.SpawnCount;
			return Quaternion.AngleAxis(angle, Vector3.forward) * (Vector3.up * Data.distanceToFlag);
		}
		return Vector3.zero;
	}

	public override string ToString()
	{
		return string.Format("{0} id {1} fight ({2})", Data.title, Id, CurrentFight);
	}

	public SoldierModelReplay Serialize(LevelModel level)
	{
		// IndexOf gives -1 for free units, which the replay constructor reads as no tower.
		var replay = new SoldierModelReplay
		{
			birthTime = _birthTime.ToArray(),
			deathTime = _deathTime.ToArray(),
			tower = level.towerList.IndexOf(Tower),
			data = Data.id,
			id = Id,
			positionHistory = PositionHistory.Serialize()
		};
		// Base unit fields are then filled in by SerializeUnit.
		replay = (SoldierModelReplay)SerializeUnit(replay);
		return replay;
	}
}
