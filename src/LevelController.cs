/*
 * Runs a level's simulation as a discrete-event loop over LevelModel.localTime. Start creates the
 * per-unit controllers. Each Update pass asks them, in a fixed priority order, to act at the
 * current time. Only when none acts does it move the clock to the earliest next event from
 * GetNextTime, settle money and base damage, and check for defeat or victory. Player actions on
 * towers, buffs, waves and flags change the model at a given time and then call UpdateModel.
 */
using UnityEngine;

public class LevelController
{
	/// <summary>
	/// The margin used by GetNextTime, and also the divisor LogDamageStats uses to turn local time
	/// into the seconds it logs.
	/// </summary>
	public const float MIN_STEP = 10f;
	public const int MIN_TIME = 10;
	/// <summary>
	/// Caps controller actions across all Update calls of a level, because _calcCount is only reset
	/// in Start.
	/// </summary>
	const int MAX_FIRE_COUNT = 1000 * 100;
	public const int MAX_ENEMY_COUNT = 500;
	public const int MAX_SOLDIER_COUNT = 100;

	public readonly LevelModel Model;
	readonly TowerController _towerController;
	EnemyController _enemyController;
	SoldierController _soldierController;
	HeroController _heroController;
	AutoBuildController _autoBuild;
	AbilityController _abilityController;

	int _calcCount;
	int _autoBuildCount;
	int _abilityCount;
	int _enemyCount;
	int _soldierCount;
	int _heroCount;
	int _towerCount;
	int _updateCount;

	/// <summary>
	/// Set once the cap is hit; after that Update returns at once.
	/// </summary>
	bool _maxFireCountReport;

	public LevelController(LevelModel data)
	{
		Model = data;
		CellModel.CreateCell(Model);

		_towerController = new TowerController(Model);
		_maxFireCountReport = false;
	}

	/// <summary>
	/// Returns -1 when no auto builder is running.
	/// </summary>
	public float ReplayBaseHp 
	{
		get
		{
			if(_autoBuild == null)
			{
				return -1f;
			}

			return _autoBuild.ReplayBaseHp;
		}
	}

	/// <summary>
	/// Must run before Update, because it creates the controllers Update calls. A hero controller
	/// exists only when the level has heroes. Inventory and base-health history are reset, and the
	/// start currency is granted at time 0, before the auto builder takes its first step.
	/// </summary>
	public void Start(bool isAutoBuild = false)
	{
		_enemyController = new EnemyController(Model);
		_soldierController = new SoldierController(Model);
		if (Model.heroList.Count > 0)
		{
			_heroController = new HeroController(Model);
		}
		_abilityController = new AbilityController(Model);

		Model.baseHealthHistory.Clear();
		Model.inventory.Clear();
		Model.inventory.ApplyDrops(0, Model.data.startCurrency.ResourceList, 1f);

		_calcCount = 0;
		if(isAutoBuild)
		{
			_autoBuild = AutoBuildController.CreateAutoBuilder(this);
			if(_autoBuild != null)
			{
				_autoBuild.Update(Model.localTime);
			}
		}
	}

	/// <summary>
	/// Simulates up to lastTime plus 20, and prepares enemy waves 20 units further. Does nothing
	/// when the clock is already at or past lastTime, the level is complete, or the action cap was
	/// reached.
	/// </summary>
	public void Update(float lastTime)
	{
		if (_maxFireCountReport || Model.localTime >= lastTime)
		{
			return;
		}

		if(_calcCount >= MAX_FIRE_COUNT)
		{
			_maxFireCountReport = true;
			string log = string.Format("level {0} MAX_FIRE_COUNT error: b{1}/a{2}/e{3}/s{4}/h{5}/t{6}", Model.data.id, _autoBuildCount, _abilityCount, _enemyCount, _soldierCount, _heroCount, _towerCount);
			Debug.LogError(log);

			return;
		}

		if(Model.localTime > Model.CompleteLevel)
		{
			return;
		}
		
		lastTime += 20f;
		_enemyController.UpdateSpawnWave(lastTime + 20f);

		while(Model.localTime <= lastTime && 
			  Model.localTime <= Model.CompleteLevel && 
			  _calcCount < MAX_FIRE_COUNT)
		{
			// Each pass lets exactly one controller act, first in this order. Earlier controllers
			// therefore finish all work due now before later ones run, and time only moves in the
			// else branch.
			_calcCount++;

			if(_autoBuild != null && _autoBuild.Update(Model.localTime))
			{
				_autoBuildCount++;
			}
			else if(_abilityController.Update())
			{
				_abilityCount++;
			}
			else if(_enemyController.Update())
			{
				_enemyCount++;
			}
			else if(_soldierController.Update())
			{
				_soldierCount++;
			}
			else if(_heroController != null && _heroController.Update())
			{
				_heroCount++;
			}
			else if(_towerController.Update())
			{
				_towerCount++;
			}
			else
			{
				// Events beyond the window stay pending for the next Update call.
				var nextTime = GetNextTime(lastTime);
				if(nextTime > lastTime)
				{
					break;
				}

				Model.UpdateModel(nextTime);
				UpdateMoney();

				// Both defeat and victory push the model to float.MaxValue, so later calls find
				// the level finished.
				if(Model.baseHealthHistory.DeathTime(0) <= Model.localTime)
				{
					Debug.LogFormat("Поражение! {0} База уничтоженна :(", Model.localTime);
					LogDamageStats();
					Model.UpdateModel(float.MaxValue);
					break;
				}

				var nowEnemyTime = Model.GetWhenLivingEnemy();
				if(nowEnemyTime >= float.MaxValue)
				{
					Debug.LogFormat("Победа! {0} Все враги уничтоженны", Model.localTime);
					LogDamageStats();
					Model.UpdateModel(float.MaxValue);
					break;
				}

				_updateCount++;
			}
		}

		// The per-controller counters show which controller kept acting.
		if(_calcCount >= MAX_FIRE_COUNT)
		{
			Debug.LogErrorFormat("LevelController calcCount {0} > {1}!", _calcCount, MAX_FIRE_COUNT);
			Debug.LogErrorFormatToKibana("LevelController calcCount {0} > {1}!", _calcCount, MAX_FIRE_COUNT);
			Debug.LogFormat("_autoBuildCount {0}", _autoBuildCount);
			Debug.LogFormat("_abilityCount {0}",   _abilityCount);
			Debug.LogFormat("_enemyCount {0}",     _enemyCount);
			Debug.LogFormat("_soldierCount {0}",   _soldierCount);
			Debug.LogFormat("_heroCount {0}",      _heroCount);
			Debug.LogFormat("_towerCount {0}",     _towerCount);
			Debug.LogFormat("_updateCount {0}",    _updateCount);
		}
	}

	public TowerModel UpgradeTower(float time, CellModel buildPlace)
	{
		// Upgrading needs a live tower (removeTime still float.MaxValue) below stage 3 and money
		// for the next stage. The charge uses price index stageNum, so going from stage 1 to 2
		// pays price[1].
		var tower = buildPlace[time];
		if(tower == null || tower.removeTime < float.MaxValue)
		{
			return null;
		}

		if(tower.stageNum >= 3)
		{
			return null;
		}

		if(!_towerController.HasMoneyForBuild(time, tower.data.Id, tower.stageNum + 1))
		{
			return null;
		}

		var newTower = _towerController.SpawnTower (time, buildPlace, tower.data.Id, tower.stageNum + 1);
		Model.inventory.SubstractPrice(newTower.birthTime, newTower.data.price[tower.stageNum].ResourceList);
		Model.UpdateModel(time);
		return newTower;
	}

	public TowerModel SpawnTower(float time, CellModel buildPlace, int typeId)
	{
		// Only a place empty at this time can be built on; the first stage costs price[0].
		if(!_towerController.HasMoneyForBuild(time, typeId, 1))
		{
			return null;
		}

		var area = buildPlace[time];
		if(area != null)
		{
			return null;
		}

		var newTower = _towerController.SpawnTower (time, buildPlace, typeId, 1);
		Model.inventory.SubstractPrice(newTower.birthTime, newTower.data.price[0].ResourceList);
		Model.UpdateModel(time);
		return newTower;
	}

	/// <summary>
	/// Marks the tower removed at time rather than deleting it. Its soldiers are removed and
	/// sellDrop[stageNum - 1] is paid back.
	/// </summary>
	public TowerModel RemoveTower(float time, CellModel buildPlace)
	{
		var tower = buildPlace[time];
		if(tower == null || tower.removeTime < float.MaxValue)
		{
			return null;
		}
		
		tower.removeTime = time;
		_towerController.RemoveSoldiers(tower.removeTime, tower);
		Model.inventory.ApplyDrops(tower.removeTime, tower.data.sellDrop[tower.stageNum - 1].ResourceList, 1f);

		return tower;
	}

	/// <summary>
	/// A spawning buff must land near the path; otherwise nothing is applied and false is returned.
	/// </summary>
	public bool ApplyBuff(float time, BuffTypeData buffData, Vector3 hitPos)
	{
		if(buffData.ability.CanSpawn && !Model.IsNearPath(hitPos))
		{
			return false;
		}

		_abilityController.ApplyBuff(time, buffData, hitPos);
		Model.inventory.ApplyDrops(time, buffData.drop.ResourceList, 1f);
		Model.UpdateModel(time);

		Main.Instance.player.TryUnlockHolyRockGoogleAchievement(buffData.id);
		return true;
	}

	/// <summary>
	/// Before the first wave this just starts it. Later, starting early pays SkipDrop scaled by the
	/// share of waiting skipped. With the last enemy born at 100, the next wave due at 300 and a
	/// call at 150, the scale is (300-150)/(300-100) = 0.75.
	/// </summary>
	public void StartNextWave(float time)
	{
		if(_enemyController.BeforeFirstWave)
		{
			_enemyController.StartFirstWave(time);
		}
		else
		{
			var currentWave = Model.GetCurrentWave(time);
			if(currentWave == null)
			{
				return;
			}

			var nextWave = Model.GetNextWave(time);
			if(nextWave == null)
			{
				return;
			}

			var moneyRate = (nextWave.spawnTime - time) / (nextWave.spawnTime - currentWave.LastEnemyBirth(Model));
			var timeLine = _enemyController.StartNextWave(time);
			if(timeLine == null)
			{
				return;
			}
			Model.inventory.ApplyDrops(time, timeLine.SkipDrop, moneyRate);
		}

		Model.UpdateModel(time);
		// Towers and soldiers are notified one MIN_STEP after the call.
		_towerController.StartNextWave(time + MIN_STEP);
		_soldierController.StartNextWave(time + MIN_STEP);
	}

	/// <summary>
	/// The tower is looked up at localTime, not at time. The flag must be near the path, with its
	/// squared distance from the cell within soldierRange2.
	/// </summary>
	public bool MoveTowerFlag(float time, CellModel towerCell, Vector3 flagPos)
	{
		var tower = towerCell[Model.localTime];
		if(tower == null)
		{
			return false;
		}

		if(!Model.IsNearPath(flagPos))
		{
			return false;
		}

		var sqrDist = (towerCell.position - flagPos).sqrMagnitude;
		if(sqrDist > tower.soldierRange2)
		{
			return false;
		}

		towerCell.soldierPoint = flagPos;

		_soldierController.SetTowerFlag(time, tower);

		return true;
	}

	public bool MoveHeroFlag(float time, Vector3 flagPos)
	{
		if(!Model.IsNearPath(flagPos))
		{
			return false;
		}

		Model.heroPoint = flagPos;

		_heroController.SetFlag(time);

		return true;
	}

	/// <summary>
	/// Starts from the tower time. Another controller's time replaces it only when it is more than
	/// MIN_STEP earlier. With the tower at 100, a hero time of 95 keeps 100, while 85 gives 85. The
	/// asserts flag a controller whose next time is not after localTime.
	/// </summary>
	float GetNextTime(float lastTime)
	{
		Debug.AssertFormat(Model.localTime < _towerController.NextTime, "_towerController next {0} localTime {1} lastTime {2}", _towerController.NextTime, Model.localTime, lastTime);
		if(_heroController != null)
		{
			Debug.AssertFormat(Model.localTime < _heroController.NextTime, "_heroController next {0} localTime {1} lastTime {2}", _heroController.NextTime, Model.localTime, lastTime);
		}
		Debug.AssertFormat(Model.localTime < _soldierController.NextTime, "_soldierController next {0} localTime {1} lastTime {2}", _soldierController.NextTime, Model.localTime, lastTime);
		Debug.AssertFormat(Model.localTime < _abilityController.NextTime, "_abilityController next {0} localTime {1} lastTime {2}", _abilityController.NextTime, Model.localTime, lastTime);
		Debug.AssertFormat(Model.localTime < _enemyController.NextTime, "_enemyController next {0} localTime {1} lastTime {2}", _enemyController.NextTime, Model.localTime, lastTime);

		var time = _towerController.NextTime;

		if(_heroController != null)
		{
			if(_heroController.NextTime + MIN_STEP < time)
			{
				time = _heroController.NextTime;
			}
		}

		if(_soldierController.NextTime + MIN_STEP < time)
		{
			time = _soldierController.NextTime;
		}

		if(_abilityController.NextTime + MIN_STEP < time)
		{
			time = _abilityController.NextTime;
		}

		if(_enemyController.NextTime + MIN_STEP < time)
		{
			time = _enemyController.NextTime;
		}

		return time;
	}

	/// <summary>
	/// Settles each enemy once, marked by PickupDrop, after its DeathTime has passed and it is out
	/// of a fight. A killed enemy pays its drop at its death time. Any other enemy subtracts its
	/// Damage from base health at that time.
	/// </summary>
	void UpdateMoney()
	{
		foreach(var enemy in Model.enemyDic.Values)
		{
			if(enemy.PickupDrop || enemy.InFight || enemy.DeathTime > Model.localTime)
			{
				continue;
			}

			if(enemy.WillBeKilled)
			{
				Model.inventory.ApplyDrops(enemy.DeathTime, enemy.MoneyDrop, 1f);
			}
			else
			{
				Model.baseHealthHistory.AppendShortImpulse(enemy.DeathTime, -enemy.Damage);
			}
			enemy.PickupDrop = true;
		}
	}

	/// <summary>
	/// Adds each soldier's damage into its tower's entry. It then logs each tower's damage per
	/// price per lifetime, where the lifetime ends at removal or now.
	/// </summary>
	void LogDamageStats()
	{
		foreach(var soldier in Model.soldierDic.Values)
		{
			if(soldier.Tower == null)
			{
				continue;
			}

			float damage;
			if(Model.damageByUnit.TryGetValue(soldier.Id, out damage))
			{
				float towerDamage; 
				if(Model.damageByUnit.TryGetValue(soldier.Tower.Id, out towerDamage))
				{
					Model.damageByUnit[soldier.Tower.Id] = towerDamage + damage;
				}
				else
				{
					Model.damageByUnit.Add(soldier.Tower.Id, damage);
				}
			}
		}
		foreach(var tower in Model.towerList)
		{
			float damage;
			if(Model.damageByUnit.TryGetValue (tower.Id, out damage))
			{
				var price = tower.data.TotalSilver(tower.stageNum);
				var seconds = (Mathf.Min (Model.localTime, tower.removeTime) - tower.birthTime) / LevelController.MIN_STEP;
				Debug.LogFormat("{0}: {1} = dmg({2})/(price({3})*time({4}))", tower.data.Title, damage / (price * seconds), damage, price, seconds);
			}
		}

		if(_autoBuild != null)
		{
			var totalHp = Model.baseHealthHistory[float.MaxValue]; 

			Debug.LogFormat("Final baseHP: botPlay {0} rePlay {1}", totalHp, _autoBuild.ReplayBaseHp);
		}
	}
}
