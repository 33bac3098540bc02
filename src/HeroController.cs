/*
 * Drives the level's hero in a time-stepped simulation. Each Update call looks up the hero at the
 * level's current time and performs at most one due action, in the fixed order death spawn, heal,
 * ability spawn, then movement or combat. NextTime reports the earliest pending heal, spawn or
 * move time so the level loop can advance its clock. Melee and ability targeting share one
 * preference: enemies not yet in a fight come first, then the lowest DeathTime. MoveToFight writes
 * the melee exchange into both the hero's and the enemy's timelines.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroController
{
	public const int CURRENCY_EXP_ID = 5;
	readonly LevelModel _level;
	public int heroExp;

	public HeroController(LevelModel model)
	{
		_level = model;
	}

	/// <summary>
	/// Returns true when an action ran, so the level loop calls again before advancing time.
	/// Returns false when nothing is due at localTime.
	/// </summary>
	public bool Update()
	{
		var hero = _level.GetHero(_level.localTime);
		if(hero == null)
		{
			return false;
		}

		// Only the first due check runs per call. If both NextHeal and NextSpawn are at or before
		// localTime, healing runs now and spawning runs on the next call.
		if(hero.LastDeathTime <= _level.localTime)
		{
			SpawnSoldierByDeath(hero);
			return true;
		}
		
		if(hero.NextHeal <= _level.localTime)
		{
			SoldierHealing(hero);
			return true;
		}

		if(hero.NextSpawn <= _level.localTime)
		{
			SoldierSpawn(hero);
			return true;
		}

		if(hero.NextMove <= _level.localTime)
		{
			Fight(hero);
			return true;
		}

		return false;
	}

	/// <summary>
	/// The minimum of NextMove, NextSpawn and NextHeal, without LastDeathTime. With no hero it is
	/// float.MaxValue, so this controller never limits the next step.
	/// </summary>
	public float NextTime
	{
		get
		{ 
			var hero = _level.GetHero(_level.localTime);
			if(hero == null)
			{
				return float.MaxValue; 
			}

			var time = hero.NextMove;
			if(hero.NextSpawn < time)
			{
				time = hero.NextSpawn;
			}

			if(hero.NextHeal < time)
			{
				time = hero.NextHeal;
			}

			return time;
		}
	}

	/// <summary>
	/// Only a hero outside a fight walks back. The start time is raised to the last recorded
	/// position time, so movement is never written before existing history.
	/// </summary>
	public void SetFlag(float time)
	{
		var hero = _level.GetHero(time);
		if(!hero.InFight)
		{
			if(hero.positionHistory.LastTime > time)
			{
				time = hero.positionHistory.LastTime;
			}
			hero.MoveBack(time);
		}
	}

	public void SoldierHealing(HeroModel hero)
	{
		if(!hero.IsNowEnabled)
		{
			hero.HoldAbility(float.MaxValue);
			return;
		}

		var birth = _level.localTime;
		hero.HealAlly(birth, true);
	}

	/// <summary>
	/// NextFireList is indexed in parallel with AbilityList. A due spawn ability that finds a
	/// target places a soldier at the target's position. Without a target it retries 10 time units
	/// later. Afterwards NextSpawn becomes the earliest fire time among spawn abilities, or
	/// float.MaxValue if there are none.
	/// </summary>
	public void SoldierSpawn(HeroModel hero)
	{
		if(!hero.IsNowEnabled || _level.soldierDic.Count >= LevelController.MAX_SOLDIER_COUNT)
		{
			Debug.LogErrorFormat("Soldier spawn limit exceeded {0} >= {1}", _level.soldierDic.Count, LevelController.MAX_SOLDIER_COUNT);
			hero.NextSpawn = float.MaxValue;
			return;
		}				

		var birth = _level.localTime;

		for(var i=0; i<hero.AbilityList.Count; i++)
		{
			var abilityData = hero.AbilityList[i];
			if(!abilityData.CanSpawn)
			{
				continue;
			}

			var nextFire = hero.NextFireList[i];
			if(nextFire > birth)
			{
				continue;
			}

			var targetEnemy = FindAbilityTarget(abilityData);
			if(targetEnemy != null)
			{
				SoldierModel.CreateSoldier(_level, abilityData, birth, targetEnemy.Position);
				// Cooldown is added to the scheduled time, not to now. For example, fire time 100,
				// Cooldown 30 and a call at 120 give a next fire time of 130.
				hero.NextFireList[i] += abilityData.Cooldown;
			}
			else
			{
				hero.NextFireList[i] = birth + 10f;
			}
		}

		hero.NextSpawn = float.MaxValue;
		for(var i=0; i<hero.AbilityList.Count; i++)
		{
			if(!hero.AbilityList[i].CanSpawn)
			{
				continue;
			}

			var fire = hero.NextFireList[i];
			if(fire < hero.NextSpawn)
			{
				hero.NextSpawn = fire;
			}
		}
	}

	/// <summary>
	/// Clears the flag, creates every death-spawn soldier at the hero's death time and position,
	/// then schedules the hero's return at death time plus respawnCooldown.
	/// </summary>
	public void SpawnSoldierByDeath(HeroModel hero)
	{
		hero.NeedDeathSpawn = false;

		foreach(var ability in hero.AbilityList)
		{
			if(!ability.CanDeathSpawn)
			{
				continue;
			}
			SoldierModel.CreateSoldier(_level, ability, hero.LastDeathTime, hero.Position);
		}

		var heroDeathBirth = hero.LastDeathTime + hero.data.respawnCooldown;
		hero.Fire(heroDeathBirth, hero.Position);
	}

	/// <summary>
	/// A NoAttack hero retreats, and an archer that is out of a fight and away from its point walks
	/// back. Otherwise a melee target is engaged. Failing that, the next archer ability fires at
	/// its own target, and with none the hero retreats.
	/// </summary>
	void Fight(HeroModel hero)
	{
		if(hero.NoAttack)
		{
			hero.MoveBackAndWait();
			return;
		}

		if(!hero.InFight && hero.IsArcher && !hero.IsNearPoint)
		{
			hero.MoveBack(_level.localTime);
			return;
		}

		var target = (hero.InFight) ? FindFreeTarget(hero) : FindTarget(hero);
		if(target != null)
		{
			MoveToFight(hero, target);
			return;
		}

		var archerIndex = hero.NextArcherIndex;
		if(archerIndex >= 0)
		{
			target = FindAbilityTarget(hero.AbilityList[archerIndex]);
			if(target != null)
			{
				hero.HoldAbility(hero.NextMove);
				hero.MessileAttack(target, hero.NextArcherIndex);
			}
			else 
			{
				hero.MoveBackAndWait();
			}
		}
		else
		{
			hero.MoveBackAndWait();
		}
	}

	/// <summary>
	/// A free enemy always replaces a busy pick, and a busy enemy only replaces a busy pick.
	/// Otherwise a lower or equal DeathTime wins. With A busy (50), B free (80) and C free (60),
	/// the pick goes A, then B, then C.
	/// </summary>
	EnemyModel FindTarget(HeroModel hero)
	{
		EnemyModel target = null;
		var minScore = float.MaxValue;
		bool isBusyTarget = true;
				
		foreach(var item in GetEnemyNear(hero))
		{
			if(!hero.InFocusRange(item))
			{
				continue;
			}

			var score = item.DeathTime; 
			if(!item.InFight)
			{
				if(!isBusyTarget && (minScore < score))
				{
					continue;
				}
			}
			else
			{
				if(!isBusyTarget)
				{
					continue;
				}
				if(minScore < score)
				{
					continue;
				}
			}

			minScore = score;
			isBusyTarget = item.InFight;
			target = item;
		}
		return target;
	}

	/// <summary>
	/// Keeps currentFight when the hero is already its recorded attacker. Otherwise it takes the
	/// free enemy with the strictly lowest DeathTime, falling back to currentFight.
	/// </summary>
	EnemyModel FindFreeTarget(HeroModel hero)
	{
		if(hero.currentFight.CurrentAttackerId == hero.Id)
		{
			return hero.currentFight;
		}

		EnemyModel target = null;
		var minScore = float.MaxValue;

		foreach(var item in GetEnemyNear(hero))
		{
			if(!hero.InFocusRange(item))
			{
				continue;
			}

			if(item.InFight)
			{
				continue;
			}

			var score = item.DeathTime;
			if(minScore <= score)
			{
				continue;
			}

			minScore = score;
			target = item;
		}

		return (target != null) ? target : hero.currentFight;
	}

	/// <summary>
	/// Uses the same preference as FindTarget, but range is measured from the level's hero point.
	/// An ability with Range zero or less never gets a target.
	/// </summary>
	EnemyModel FindAbilityTarget(AbilityData ability)
	{
		if(ability.Range <= 0)
		{
			return null;
		}

		EnemyModel target = null;
		var minScore = float.MaxValue;
		var isBusyTarget = true;

		foreach(var item in GetEnemyNear(ability))
		{
			if(!ability.InRange(_level.heroPoint, item, 0))
			{
				continue;
			}

			var score = item.DeathTime; 
			if(!item.InFight)
			{
				if(!isBusyTarget && (minScore < score))
				{
					continue;
				}
			}
			else
			{
				if(!isBusyTarget)
				{
					continue;
				}
				if(minScore < score)
				{
					continue;
				}
			}

			minScore = score;
			isBusyTarget = item.InFight;
			target = item;
		}
		return target;
	}

	IEnumerable<EnemyModel> GetEnemyNear(AbilityData ability)
	{
		foreach(var enemy in _level.enemyDic.Values)
		{
			if(!enemy.IsNowEnabled) continue;

			if(enemy.WillBeKilled)
			{
				continue;
			}

			if(!ability.CompareTag(enemy.TagList))
			{
				continue;
			}

			yield return enemy;
		}
	}

	/// <summary>
	/// An enemy is yielded once per matching hero ability, so it can repeat. The selectors above
	/// reach the same pick either way.
	/// </summary>
	IEnumerable<EnemyModel> GetEnemyNear(HeroModel hero)
	{
		foreach(var enemy in _level.enemyDic.Values)
		{
			if(!enemy.IsNowEnabled) continue;

			if(enemy.WillBeKilled)
			{
				continue;
			}

			foreach(var ability in hero.AbilityList)
			{
				if(ability.CompareTag(enemy.TagList))
				{
					yield return enemy;
				}
			}
		}
	}

	/// <summary>
	/// Switching to another enemy first ends the current fight at localTime. Melee starts no
	/// earlier than localTime, and timeMeleeStart is read after MoveToMelee has run.
	/// </summary>
	void MoveToFight(HeroModel hero, EnemyModel enemy)
	{
		if(hero.InFight)
		{
			if(hero.currentFight.Id != enemy.Id)
			{	
				hero.WinFight(_level.localTime);
			}
		}

		var timeMeleeStep = hero.NextMove;
		if(!hero.InFight)
		{
			if(_level.localTime > timeMeleeStep) 
			{
				timeMeleeStep = _level.localTime;
			}
			hero.MoveToMelee(timeMeleeStep, enemy);
		}

		var timeMeleeStart = hero.NextMove;
		if(enemy.WillBeKilled)
		{
			hero.WinFight(timeMeleeStep);
		}
		else
		{
			// A free enemy, or one already fighting this hero, turns and strikes back. Each
			// enemy.MeleeAttack returns its next strike time. The loop stops at timeMeleeEnd, or
			// once either death time is no longer after it.
			var timeMeleeEnd = hero.MeleeAttack(timeMeleeStart, enemy);
			if(string.IsNullOrEmpty(enemy.CurrentAttackerId) || enemy.CurrentAttackerId == hero.Id)
			{
				enemy.Rotate(timeMeleeStep, hero.CurrentPosition - enemy.CurrentPosition);
				for(var time=timeMeleeStart; time<timeMeleeEnd && (enemy.DeathTime >= timeMeleeEnd && hero.LastDeathTime > timeMeleeEnd); time=enemy.MeleeAttack(time, hero));
				enemy.CurrentAttackerId = (hero.LastDeathTime > timeMeleeEnd) ? hero.Id : string.Empty;
			}
			enemy.StayAndFight(timeMeleeStep, timeMeleeStart, timeMeleeEnd, hero);
			hero.StayAndFight(timeMeleeStart, timeMeleeEnd, enemy);

			// The exchange may have sealed the enemy's death, so the win is recorded at that death
			// time.
			if(enemy.WillBeKilled)
			{
				hero.WinFight(enemy.DeathTime);
			}
		}
	}
}
