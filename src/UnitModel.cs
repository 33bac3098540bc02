/*
 * Shared base for units that take damage. Health, shields and buff markers are each a
 * HitPointModel timeline, and effects are written into them as impulses, rates or buffs at given
 * times rather than applied once. The damage and heal methods write to these timelines, then call
 * the subclass's UpdateDeath to recompute when the unit dies and record the first killer.
 * Per-attacker damage totals go into the level's damageByUnit table. Subclasses supply resistance,
 * position, regeneration cuts and slows.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class UnitModel : GunnerModel
{
	public HitPointModel HealthHistory;
	/// <summary>
	/// Shield pool with a maximum of 1000; each shield adds its absorb at its start and removes it
	/// after its duration.
	/// </summary>
	public HitPointModel ShieldHistory = new HitPointModel(1000f, 0f);
	public const float MinDist = 1f;

	/// <summary>
	/// Buff timelines with a maximum of 100 serve as on/off markers and read as active when
	/// positive.
	/// </summary>
	private readonly HitPointModel _poisonBuffHistory = new HitPointModel(100f, 0f);
	private readonly HitPointModel _aoeBuffHistory = new HitPointModel(100f, 0f);
	private readonly HitPointModel _healBuffHistory = new HitPointModel(100f, 0f);
	/// <summary>
	/// Start times of heals, scanned by GetNextHeal.
	/// </summary>
	private readonly List<float> _healTimeList = new List<float>(1);
	public string KillerId = string.Empty;
	public bool IsNowEnabled;
	public float Health;
	public Vector3 Position;
	public float NextSpawn;
	public bool NeedDeathSpawn;
	public float NextMove;

	public abstract ResistTypeData Resist { get; }
	public abstract void UnderFire(float start, float finish);
	internal abstract bool UpdateDeath(bool needSpawn);
	public abstract float GetDeathTime(float time);
	public abstract override Vector3 GetPosition(float time);
	protected abstract void AppendSlow(float start, float finish, float percent);

	protected UnitModel()
	{ }

	protected UnitModel(UnitModelReplay replay) : base(replay)
	{
		NextSpawn = float.MaxValue;
		HealthHistory = new HitPointModel(replay.healthHistory);
		ShieldHistory = new HitPointModel(replay.shieldHistory);
		KillerId = replay.KillerId;
		_poisonBuffHistory = new HitPointModel(replay.poisonBuffHistory);
		_aoeBuffHistory = new HitPointModel(replay.aoeBuffHistory);
		_healBuffHistory = new HitPointModel(replay.healBuffHistory);
		_healTimeList.AddRange(replay.healTimeList);
	}

	/// <summary>
	/// Heal a soldier
	/// </summary>
	/// <param name="time">Start moment</param>
	/// <param name="modificator">Heal parameters</param>
	/// <returns>Completed</returns>
	public bool AppendHeal(float time, ModificatorTypeData modificator)
	{
		bool result = false;
		switch (modificator.type)
		{
			case ModificatorTypeData.ModificatorType.Heal:
				// Negative heal values act as damage: they hit health directly, with no shield or
				// resist step. A resulting death is credited to the unit itself if no killer is
				// recorded yet.
				if (modificator.healPercent < 0 || modificator.healValue < 0)
				{
					if (modificator.healValue < 0)
					{
						HealthHistory.AppendShortImpulse(time, modificator.healValue);
					}
					if (modificator.healPercent < 0)
					{
						// The percent is of max health: at max 200, -25 percent is a hit of 50.
						HealthHistory.AppendShortImpulse(time, HealthHistory.maxValue * modificator.healPercent / 100);
					}
					if (UpdateDeath(true) && string.IsNullOrEmpty(KillerId))
						KillerId = Id;
					result = true;
				}
				else 
				if (Health < HealthHistory.maxValue)
				{
					if (modificator.healValue > 0)
					{
						HealthHistory.AppendShortImpulse(time, modificator.healValue);
					}
					if (modificator.healPercent > 0)
					{
						HealthHistory.AppendShortImpulse(time, HealthHistory.maxValue * modificator.healPercent / 100);
					}
					var duration = modificator.duration;
					// The heal marker lasts at least 10 seconds.
					if (duration < 10)
						duration = 10;
					_healBuffHistory.AppendBuff(time, duration);
					_healTimeList.Add(time);
					result = true;
					Health = HealthHistory[time];
				}
				break;
			case ModificatorTypeData.ModificatorType.Shield:
				// Adds the absorb now and takes the same amount back after the duration.
				ShieldHistory.AppendShortImpulse(time, modificator.shieldAbsorb);
				ShieldHistory.AppendShortImpulse(time + modificator.duration, -modificator.shieldAbsorb);
				result = true;
				break;
			case ModificatorTypeData.ModificatorType.Boost:
				result = AppendBoost(time, modificator);
				break;
		}
		return result;
	}

	public void AppendDamage(float hitTime, AbilityData ability, string gunOwnerId, float damageBoost = 1f)
	{
		// Regeneration is cut for one cooldown of the ability before its modifiers are applied.
		UnderFire(hitTime, hitTime + ability.Cooldown);
		foreach (var modificator in ability.modificatorList)
		{
			AppendDamage(hitTime, modificator, gunOwnerId, damageBoost);
		}
	}

	public void AppendSlowBuff(float fireTime, ModificatorTypeData modificator)
	{
		if (modificator.HasSlow)
		{
			CooldownSlowHistory.AppendBoost(fireTime, fireTime + modificator.duration, 1f);
			HoldAbility(fireTime + modificator.duration);
		}
	}

	public void AppendDamage(float hitTime, ModificatorTypeData modificator, string gunOwnerId, float damageBoost)
	{
		var deathStart = hitTime;
		var deathFinish = hitTime + modificator.duration;
		// Instant hits (duration zero or less) get an impulse that starts 0.1 before the hit time.
		if (modificator.duration <= 0)
			deathStart -= 0.1f;

		if (modificator.damage > 0)
		{
			var buffTime = modificator.duration > 10 ? modificator.duration : 10;
			var damage = modificator.damage * damageBoost;
			// Damage is boosted, then reduced by the resist percent: 40 with boost 1.5 is 60, and
			// 25 percent resist leaves 45.
			damage -= damage * Resist.GetResist(modificator) / 100;
			var shield = ShieldHistory[hitTime];
			if (modificator.type == ModificatorTypeData.ModificatorType.Poison)
			{
				_poisonBuffHistory.AppendBuff(hitTime, buffTime);
				// Poison skips shields and is spread as a rate over the duration: 45 over 5
				// seconds is -9 per second.
				HealthHistory.AppendPoison(hitTime, hitTime + modificator.duration, -damage / modificator.duration);
			}
			else
			{
				if (modificator.radiusMax > 0)
					_aoeBuffHistory.AppendBuff(hitTime, buffTime);
				if (shield > 0.001f)
				{
					// The shield value at the hit time absorbs first: shield 20 against 45 takes
					// the shield to zero, and health loses 25.
					if (shield < damage)
					{
						ShieldHistory.AppendImpulse(deathStart, deathFinish, -shield);
						HealthHistory.AppendImpulse(deathStart, deathFinish, -damage + shield);
					}
					else
						ShieldHistory.AppendImpulse(deathStart, deathFinish, -damage);
				}
				else
					HealthHistory.AppendImpulse(deathStart, deathFinish, -damage);
			}
			// The tally records the post-resist damage, including any part a shield absorbed.
			if (string.IsNullOrEmpty(gunOwnerId) == false)
			{
				float exist;
				if (LevelModel.damageByUnit.TryGetValue(gunOwnerId, out exist))
					LevelModel.damageByUnit[gunOwnerId] = exist + damage;
				else
					LevelModel.damageByUnit.Add(gunOwnerId, damage);
			}
		}
		if (modificator.slowPercent > 0)
		{
			var tile = modificator.slowPercent;
			// The slowdown resist scales the slow: 50 percent with slowdown 40 becomes 30.
			if (Resist.slowdown > 0)
				tile -= tile*Resist.slowdown/100;
			AppendSlow(hitTime, hitTime + modificator.duration, tile);
			CooldownSlowHistory.AppendBoost(hitTime, hitTime + modificator.duration, tile);
			// A full stop also holds abilities until the slow ends.
			if (tile >= 100f)
				HoldAbility(hitTime + modificator.duration);
		}
		// Only the first killer is kept.
		if (UpdateDeath(true) && string.IsNullOrEmpty(KillerId))
			KillerId = gunOwnerId;
	}


	public void ResetBuff(float time)
	{
		// Clears buff markers from time on; Fire calls this when a new life starts.
		_poisonBuffHistory.ZeroFrom(time);
		_aoeBuffHistory.ZeroFrom(time);
		_healBuffHistory.ZeroFrom(time);
	}

	public bool Shield(float time)
	{
		return ShieldHistory[time] > 0;
	}

	public bool AoeBuff(float time)
	{
		return _aoeBuffHistory[time] > 0;
	}

	public bool PoisonBuff(float time)
	{
		return _poisonBuffHistory[time] > 0;
	}

	public bool HealBuff(float time)
	{
		return _healBuffHistory[time] > 0;
	}

	public float GetNextHeal(float time)
	{
		for (var index = 0; index < _healTimeList.Count; index++)
		{
			// Returns the first recorded heal that is strictly after time and less than one second
			// ahead, in recording order; otherwise float.MaxValue.
			if (_healTimeList[index] > time && _healTimeList[index] - time < 1)
				return _healTimeList[index];
		}
		return float.MaxValue;
	}

	public override Vector3 CurrentPosition
	{
		get { return Position; }
	}

	//Serialization
	public UnitModelReplay SerializeUnit(UnitModelReplay replay)
	{
		replay.healthHistory = HealthHistory.Serialize();
		replay.shieldHistory = ShieldHistory.Serialize();
		replay.KillerId = KillerId;
		replay.poisonBuffHistory = _poisonBuffHistory.Serialize();
		replay.aoeBuffHistory = _aoeBuffHistory.Serialize();
		replay.healBuffHistory = _healBuffHistory.Serialize();
		replay.healTimeList = _healTimeList.ToArray();
		// Base gunner fields are filled last.
		replay = (UnitModelReplay)SerializeGunner(replay);
		return replay;
	}
}
