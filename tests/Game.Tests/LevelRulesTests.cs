/*
 * Plays levels through LevelRun after a fresh StartGame, builds and upgrades towers, calls the
 * first wave and runs the simulation. It then reads back the model's recorded histories of health,
 * position, fire traces, base health and money to check combat, path and economy rules. Shots
 * reaches the private lists of each fire trace by reflection, so shot times and targets can be
 * compared with where the targets were.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class LevelRulesTests
{
    /// <summary>
    /// Each shot of the tower as the fire trace keeps it: when it left and whom it was aimed at.
    /// </summary>
    static IEnumerable<(float time, UnitModel target)> Shots(TowerModel tower)
    {
        const BindingFlags hidden = BindingFlags.Instance | BindingFlags.NonPublic;
        foreach (var trace in tower.FireTraceList)
        {
            // The two lists run in step: the shot at index i left at times[i] toward targets[i],
            // and the loop counts by times.
            var times = (List<float>)typeof(FireTraceModel).GetField("_shootTimeList", hidden).GetValue(trace);
            var targets = (List<UnitModel>)typeof(FireTraceModel).GetField("_targetList", hidden).GetValue(trace);
            for (int i = 0; i < times.Count; i++) yield return (times[i], targets[i]);
        }
    }

    /// <summary>
    /// Tower 401 at stage 2 should reach 300 and hit flyers; tower 3 at stage 1 should reach 320
    /// and never hit them.
    /// </summary>
    [Theory]
    [InlineData(401, 2, 300, true)]
    [InlineData(3, 1, 320, false)]
    public void ATowerShootsOnlyAtEnemiesOfItsTagsWithinItsRangeAndTheStagesAddition(int towerId, int stage, int range, bool flying)
    {
        Harness.StartGame();
        var run = LevelRun.Play(35);
        var cell = run.Cell(5, 7);
        run.Build(cell, towerId);
        if (stage == 2) run.Upgrade(cell);
        run.View.SkipWave();
        run.View.Speed = LevelView.FAST_SPEED;

        run.RunToEnd();

        // Reads the tower standing on the cell one time unit before the run ended.
        var shots = Shots(cell[run.Time - 1]).ToList();
        var distances = shots.Select(s => (s.target.GetPosition(s.time) - cell.position).magnitude).ToList();
        // The farthest shot, measured from the cell to the target where it was when the shot left,
        // must lie within 20 of the range without passing it.
        Assert.InRange(distances.Max(), range - 20, range);
        Assert.Equal(flying, shots.Any(s => ((EnemyModel)s.target).Data.IsFlying));
        // HealthHistory at float.MaxValue is an enemy's final health; a flyer ends below full only
        // if this lone tower can hit flyers.
        Assert.Equal(flying, run.Model.enemyDic.Values.Where(e => e.Data.IsFlying).Any(e => e.HealthHistory[float.MaxValue] < e.Data.hp));
    }

    /// <summary>
    /// Tower 401 on enemy 1 should deal 12 with no poison and a 30% slow; tower 5 on enemy 2 should
    /// deal 22.5 plus 20 poison and no slow.
    /// </summary>
    [Theory]
    [InlineData(401, 1, 12, 0, 30)]
    [InlineData(5, 2, 22.5f, 20, 0)]
    public void AHitAppliesEachModificatorLessTheResistOfItsKind(int towerId, int enemyId, float damage, float poison, float slow)
    {
        Harness.StartGame();
        var run = LevelRun.Play(41);
        var tower = run.Build(run.Cell(6, 4), towerId);
        run.View.SkipWave();
        var enemy = run.Model.enemyDic.Values.First(e => e.Data.id == enemyId);
        float hit = enemy.BirthTime + 10;
        // Measured before the damage is appended, so this is the unslowed distance over the 20
        // units after the hit.
        float walked = enemy.PositionHistory.pathHistory[hit + 20] - enemy.PositionHistory.pathHistory[hit];
        var before = enemy.HealthHistory[hit - 1];

        // What a tower's shot does when it lands (GunnerModel.MessileAttack).
        enemy.AppendDamage(hit, tower.AbilityList[0], tower.Id, tower.GetDamageBoost(hit));

        Assert.Equal(before - damage, enemy.HealthHistory[hit + 0.01f], 1);
        // Poison lands over 40 units: half by hit + 20 and all by hit + 40, so 20 poison gives 10,
        // then 20.
        Assert.Equal(before - damage - poison / 2, enemy.HealthHistory[hit + 20], 1);
        Assert.Equal(before - damage - poison, enemy.HealthHistory[hit + 40], 1);
        Assert.Equal(walked * (100 - slow) / 100, enemy.PositionHistory.pathHistory[hit + 20] - enemy.PositionHistory.pathHistory[hit], 2);
    }

    [Fact]
    public void ACatapultStoneHitsTheGroundEnemiesWithinItsRadiusOfWhereItLands()
    {
        Harness.StartGame();
        var run = LevelRun.Play(32);
        var catapult = run.Build(run.Cell(3, 4), 3);
        var ability = catapult.AbilityList[0];
        run.View.SkipWave();
        run.RunUntil(() => catapult.FireTraceList.Count > 0 && catapult.FireTraceList[0].hitTimeList[0] < run.Time);

        float hit = catapult.FireTraceList[0].hitTimeList[0];
        var landed = Shots(catapult).First().target.GetPosition(hit);
        // Enemies alive at the hit within Radius of the landing point; squared lengths are
        // compared, so no root is taken.
        var near = run.Model.enemyDic.Values.Where(e => e.IsEnabled(hit) && (e.GetPosition(hit) - landed).sqrMagnitude <= ability.Radius * ability.Radius).ToList();
        Assert.InRange(near.Count, 2, ability.TargetCount);
        foreach (var enemy in run.Model.enemyDic.Values)
            Assert.Equal(near.Contains(enemy) ? ability.Damage : 0, enemy.HealthHistory[hit - 0.5f] - enemy.HealthHistory[hit + 0.01f], 2);
    }

    [Fact]
    public void EnemiesWalkTheirPathAndEachOneThatGetsThroughTakesItsDamageFromTheBase()
    {
        Harness.StartGame();
        var run = LevelRun.Play(41);
        run.View.SkipWave();
        run.View.Speed = LevelView.FAST_SPEED;

        run.RunToEnd();

        var path = run.Model.data.pathDict[1];
        float health = run.Model.data.baseMaxHp;
        // No tower is built, so enemies leave by reaching the base, taken in order of arrival;
        // once base health is zero, later enemies no longer count.
        foreach (var enemy in run.Model.enemyDic.Values.OrderBy(e => e.DeathTime).TakeWhile(e => health > 0))
        {
            Assert.False(enemy.WillBeKilled);
            // Constant speed along the path: arrival is birth plus length over speed, and at half
            // that time the enemy stands at the path's middle.
            Assert.Equal(enemy.BirthTime + path.totalLength / enemy.Data.speed, enemy.DeathTime, 1);
            Assert.InRange((path[path.totalLength / 2] - enemy.GetPosition((enemy.BirthTime + enemy.DeathTime) / 2)).magnitude, 0, 0.01f);
            health = Mathf.Max(0, health - enemy.Data.damageBase);
            Assert.Equal(health, run.Model.baseHealthHistory[enemy.DeathTime + 0.01f]);
        }
        Assert.Equal(0, health);
        Assert.False(run.Won);
    }

    [Fact]
    public void TheLevelsMoneyIsItsStartMoneyLessTheTowersBuiltPlusEachKillsDrop()
    {
        Harness.StartGame();

        var run = LevelTests.Defend(35);

        // Spending is the Silver of each tower's first price entry, income only the drops of
        // killed enemies; 220 is the expected start money of level 35.
        int spent = run.Model.towerList.Sum(t => t.data.price[0].Silver);
        int drops = run.Model.enemyDic.Values.Where(e => e.WillBeKilled).Sum(e => e.Data.drop.Silver);
        Assert.Equal(220 - spent + drops, run.Money);
    }

    [Theory]
    [InlineData(0.5f, 10)]
    [InlineData(0.05f, 3)]
    public void CallingAWaveEarlyPaysItsSkipDropByTheShareOfTheWaitLeftButNoLessThanThree(float left, int reward)
    {
        Harness.StartGame();
        var run = LevelRun.Play(32);
        run.View.SkipWave();
        float last = run.Model.waveList[0].LastEnemyBirth(run.Model);
        float next = run.Model.waveList[1].spawnTime;
        // Waits until the given share of the gap between wave 0's last birth and wave 1's spawn is
        // left; 0.5 stops halfway through the gap.
        run.RunUntil(() => run.Time >= next - left * (next - last));
        int money = run.Money;

        run.View.SkipWave();
        run.Frame();

        Assert.InRange(run.Money - money, reward - 1, reward + 1);
    }

    [Fact]
    public void WhenTheLastEnemyGetsThroughAndDestroysTheBaseTheLevelIsLost()
    {
        Harness.StartGame();
        var run = LevelRun.Play(36, heroId: 1);
        run.Build(run.Cell(5, 7), 5);
        run.View.SkipWave();
        run.View.Speed = LevelView.FAST_SPEED;

        run.RunToEnd();

        var last = run.Model.enemyDic.Values.OrderBy(e => e.DeathTime).Last();
        // Every enemy but the one arriving last is killed, and that last one alone ends the level
        // with the base at zero.
        Assert.All(run.Model.enemyDic.Values.Where(e => e != last), e => Assert.True(e.WillBeKilled));
        Assert.False(last.WillBeKilled);
        Assert.Equal(last.DeathTime, run.Model.CompleteLevel, 1);
        Assert.Equal(0, run.BaseHealth);
        Assert.False(run.Won);
    }

    [Fact]
    public void ARunawaySimulationStopsAtTheFireCountLimitAndStaysStopped()
    {
        Harness.StartGame();
        var run = LevelRun.Play(32);
        run.Build(run.Cell(7, 4), 401);

        // One step of 10^7 units: the model must stop past time 1 and short of that, and the
        // further, longer step must not move it.
        run.Controller.Update(1e7f);
        float stopped = run.Model.localTime;
        run.Controller.Update(2e7f);

        Assert.InRange(stopped, 1f, 1e7f);
        Assert.Equal(stopped, run.Model.localTime);
    }

    [Fact]
    public void TheChosenHeroEntersTheLevelAtItsUpgradeLevelWithItsUpgradedAbility()
    {
        var player = Harness.StartGame().player;
        player.UpgradeHero(1, 100);
        player.UpgradeHeroModificator(1, ModificatorTypeData.ModificatorTypeDic[82]);

        var hero = LevelRun.Play(32, heroId: 1).Model.GetHero(0);

        Assert.Equal(2, hero.levelData.level);
        Assert.Equal(200, hero.HealthHistory.maxValue);
        Assert.Equal(new[] { 72, 82 }, hero.AbilityList.Select(a => a.modificatorList[0].id));
    }
}
