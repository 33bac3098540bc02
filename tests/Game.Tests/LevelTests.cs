/*
 * Plays levels in tests by driving LevelView and its LevelGUIManager screen by hand. LevelRun.Play
 * saves the tower choice and hero and has Main load the level scene. Start then builds that scene
 * from blank objects, makes the model and controller, refreshes the view and waits for the screen
 * to open. Frame advances the level's local time because the view itself is disabled, and RunUntil
 * repeats frames while reading through any dialog. Build, Upgrade, Sell and Tap act through the
 * confirm-build panel and the screen. LevelTests combines these into whole runs and checks the
 * level's model, the player's progress and the saved data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Garmerel.Native.Crossplatform;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UI;
using UnityEngine.UI;
using Xunit;
using static Example.LoadScene;
using static Harness;

/// <summary>
/// A level as LevelView plays it, with its screen (LevelGUIManager) as the scene holds it; the
/// screen's buttons are pressed for real.
/// </summary>
sealed class LevelRun
{
    /// <summary>
    /// Instance members of either visibility, so Set, Call and Frame can reach LevelView's
    /// non-public property setters, methods and the pause field by name.
    /// </summary>
    const BindingFlags Hidden = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    public readonly LevelView View;
    public readonly LevelGUIManager Screen;
    /// <summary>
    /// Ids that View.OnCompleteAchievement reports, in the order it raises them; the constructor
    /// subscribes Achieved.Add to it.
    /// </summary>
    public readonly List<int> Achieved = new List<int>();
    /// <summary>
    /// Null while the level runs; OnLevelWin sets it to true and OnLevelLose to false. A test that
    /// plays on after an end resets it to null to see the next result.
    /// </summary>
    public bool? Won;

    public LevelModel Model { get { return View.Model; } }
    public LevelController Controller { get { return View.Controller; } }
    public float Time { get { return View.LocalTime; } }
    /// <summary>
    /// The level's soft money in the model's inventory at the current local time, not the player's
    /// currencies.
    /// </summary>
    public int Money { get { return Model.inventory.GetSoftMoney(View.LocalTime); } }
    /// <summary>
    /// Base health taken from the model's history at the current local time.
    /// </summary>
    public float BaseHealth { get { return Model.baseHealthHistory[View.LocalTime]; } }

    /// <summary>
    /// Chooses the towers and the hero as the start-level screen does, then loads the level.
    /// </summary>
    public static LevelRun Play(int levelId, int heroId = 0, LevelModel.PlayMode mode = LevelModel.PlayMode.GamePlay)
    {
        // The default towers are mapped to their type data and saved as the chosen set, as the
        // start-level screen would save them.
        var player = Main.Instance.player;
        player.SaveTowerChoose(TowerTypeData.DEFAULT_TOWERS.Select(id => TowerTypeData.itemDic[id]).ToList());
        player.SaveHero(heroId);
        // The hero id is read back from the player model after SaveHero, then Main is asked to
        // load the level in the given mode.
        Main.Instance.LoadLevelScene(levelId, mode, player.Model.currentHeroId);
        return Start();
    }

    /// <summary>
    /// LevelView.Start on the level that Main was told to load.
    /// </summary>
    public static LevelRun Start()
    {
        // One engine frame lets Main's scene load happen before the active scene is checked.
        EngineLoop.Frame();
        Assert.Equal("LevelScene", SceneManager.GetActiveScene().name);
        var run = new LevelRun(LevelScene());
        var main = Main.Instance;
        // In replay mode the model is rebuilt from the replay named by Main.ReplayTitle, and no
        // controller is made or started; for the same reason Frame skips Controller.Update in
        // replay.
        if (main.LevelMode == LevelModel.PlayMode.Replay)
        {
            run.View.Model = new LevelModel(ReplayManager.ParseReplay<LevelModelReplay>(main.ReplayTitle));
        }
        else
        {
            HeroTypeData hero;
            int lvl = 0;
            var abilityList = new List<AbilityData>();
            // An unknown hero id leaves the model with level 0 and an empty ability list.
            if (HeroTypeData.HeroTypeDic.TryGetValue(main.HeroId, out hero))
            {
                PlayerModel.HeroUpgrade upgrade;
                main.player.Model.heroUpgrade.TryGetValue(main.HeroId, out upgrade);
                // Without an upgrade record lvl stays 0; with one, the model gets the stored level
                // minus one, so Level 3 becomes 2.
                if (upgrade != null) lvl = upgrade.Level - 1;
                foreach (var a in hero.abilityList)
                {
                    var mdf = main.player.Model.GetHeroUpgradeModificator(hero, a);
                    // Ability ids count from 1 in the hero's ability order. Abilities with no
                    // modificator are skipped without leaving a gap: with three abilities where
                    // the second has none, the ids are 1 and 2.
                    if (mdf != null) abilityList.Add(new AbilityData(abilityList.Count + 1, mdf));
                }
            }
            run.View.Model = new LevelModel(main.LevelId, main.LevelMode, main.HeroId, lvl, abilityList);
            // Controller has no public setter, so it is set by reflection. Start is passed true
            // only in Bot mode.
            run.Set("Controller", new LevelController(run.View.Model));
            run.Controller.Start(main.LevelMode == LevelModel.PlayMode.Bot);
        }
        // The same view refreshes that start the level: level, money, wave, then stats at the
        // current local time.
        run.Call("UpdateLevelView");
        run.View.UpdateMoneyView();
        run.Call("UpdateWaveView");
        run.Call("UpdateStatsView", run.Time);
        // The start of a level also tries the registration log, marks the level's enemies as seen
        // by the player and logs the level start.
        main.TrySendRegLog();
        main.player.AddEnemyAvailable(run.Model.data);
        main.LogManager.ProcessLevelStartLog(run.Model.data.id);
        // The screen opens over the following frames, so the run is handed back only once it
        // reports IsOpened.
        Harness.RunUntil(() => run.Screen.IsOpened);
        return run;
    }

    /// <summary>
    /// Takes the LevelView from the screen. The handlers are attached before any frame runs, so no
    /// win, loss or achievement is missed.
    /// </summary>
    LevelRun(LevelGUIManager screen)
    {
        Screen = screen;
        View = screen.LevelView;
        View.OnCompleteAchievement += Achieved.Add;
        View.OnLevelWin += () => Won = true;
        View.OnLevelLose += (waves, enemies) => Won = false;
    }

    /// <summary>
    /// The level (LevelView with the layers that the screen uses) and its screen, with the prefabs
    /// of the panels that it opens; every part is a blank object. Gives the screen, which opens on
    /// the next frames.
    /// </summary>
    static LevelGUIManager LevelScene()
    {
        // The level root gets the layers the screen looks for as children; only the camera layer
        // is blanked, and DefaultLayer is a bare object.
        var level = new GameObject("Level");
        Child<TowerLayerView>(level, "TowerLayer");
        Child<HeroLayerView>(level, "HeroLayer");
        Blank(Child<CameraLayerView>(level, "CameraLayer"));
        new GameObject("DefaultLayer").transform.SetParent(level.transform, false);
        var view = level.AddComponent<LevelView>();
        // Its Start and Update are made by Start and Frame: the drawn layers need prefabs that are not in the repository.
        view.enabled = false;
        // Each Resources.CreatePrefab registers a prefab under the path that the screen or its
        // panels load.
        Resources.CreatePrefab("TowerArea").AddComponent<Animator>();
        Blank(Resources.CreatePrefab("GUI/LastChancePanel").AddComponent<LastChancePanel>());
        var lose = Resources.CreatePrefab("GUI/LoseLevelPanel").AddComponent<LoseLevelPanel>();
        // The lose panel's two view fields point at named Text children of the panel.
        Example.LoadScene.Set(lose, "withButtonView", Child<Text>(lose.gameObject, "WithButtonView").gameObject);
        Example.LoadScene.Set(lose, "onlyTextView", Child<Text>(lose.gameObject, "OnlyTextView").gameObject);
        Blank(lose);
        var win = Resources.CreatePrefab("GUI/LevelWinPanel").AddComponent<LevelWinPanel>();
        var drops = Child<RectTransform>(win.gameObject, "Drops");
        Child<HorizontalLayoutGroup>(drops.gameObject, "Group");
        // The win panel places its drops under the Drops rect, whose child Group carries a
        // HorizontalLayoutGroup.
        Example.LoadScene.Set(win, "dropParentList", new List<RectTransform> { drops });
        Blank(win);
        var dialog = Resources.CreatePrefab("GUI/DialogPanel");
        // The dialog's animator has Open and Close states. LeftOpen, RightOpen, LeftClose and
        // RightClose are added as aliases of the same clips so side-specific state names resolve.
        var clips = OpenCloseAnimator(dialog).runtimeAnimatorController.states;
        foreach (var side in new[] { "Left", "Right" })
        {
            clips[side + "Open"] = clips["Open"];
            clips[side + "Close"] = clips["Close"];
        }
        Blank(dialog.AddComponent<DialogPanel>());
        Resources.CreatePrefab("GUI/DialogSkipBtn").AddComponent<Button>();
        // The currency and fragment drop items each get a blanked LevelDropItem plus a
        // LayoutElement.
        foreach (var drop in new[] { "GUI/LevelCurrencyDropItem", "GUI/LevelFragmentDropItem" })
            Blank(Resources.CreatePrefab(drop).AddComponent<LevelDropItem>()).gameObject.AddComponent<LayoutElement>();

        // The screen object, with its levelView and notificationPanel fields wired to the objects
        // built above.
        var screen = Screen<LevelGUIManager>("LevelGUIManager");
        Example.LoadScene.Set(screen, "levelView", view);
        var notification = Blank(Child<NotificationPanel>(screen.gameObject, "Notification"));
        // The notification gets three placeholder sprites for its icon backgrounds.
        Example.LoadScene.Set(notification.notification, "iconBgSpriteList", new List<Sprite> { new Sprite(), new Sprite(), new Sprite() });
        Example.LoadScene.Set(screen, "notificationPanel", notification);
        // The screen is activated only after its fields are set, so its Awake and Start find them
        // filled.
        Blank(screen).gameObject.SetActive(true);
        return screen;
    }

    /// <summary>
    /// LevelView.Update for one frame of the given real seconds.
    /// </summary>
    public void Frame(float seconds = 0.1f)
    {
        // New local time is old time plus seconds times View.Speed times the view's pause
        // multiplier, clamped at zero. The multiplier stays 0 before the first wave is called and
        // while paused, so time stands still. Example: at NORMAL_SPEED, Frame(1) moves Time from 0
        // to NORMAL_SPEED.
        Set("LocalTime", Math.Max(0f, Time + seconds * View.Speed * (float)typeof(LevelView).GetField("pause", Hidden).GetValue(View)));
        // In replay there is no controller, and the model plays back as time advances.
        if (Main.Instance.LevelMode != LevelModel.PlayMode.Replay) Controller.Update(Time);
        // The per-frame refreshes of LevelView.Update run after time has moved. The new-wave check
        // comes last, so it sees the updated waves.
        View.UpdateMoneyView();
        Call("UpdateStatsView", Time);
        Call("UpdateWaveView");
        Call("CheckNewWaveGenerated");
    }

    /// <summary>
    /// Runs frames until done, reading each dialog that the screen shows to its end.
    /// </summary>
    public void RunUntil(Func<bool> done, float seconds = 300)
    {
        // The budget counts real seconds at 0.1 per frame, whatever the game speed, so 300 allows
        // up to 3000 frames. done is checked before each frame.
        for (float t = 0; t < seconds && !done(); t += 0.1f)
        {
            Frame();
            // After each frame, an open dialog is read to its end before the next frame runs.
            var dialog = UnityEngine.Object.FindObjectOfType<DialogPanel>();
            while (dialog != null)
            {
                // Wait until the screen unlocks, press next, then wait until the dialog is
                // destroyed or has moved past the remembered phrase and unlocked again. Unity's
                // equality makes a destroyed dialog compare equal to null, which ends the while
                // loop.
                Harness.RunUntil(() => !Screen.IteractionLocked);
                int phrase = (int)Get(dialog, "currentPhraseIndex");
                ((Button)Get(dialog, "nextBtn")).onClick.Invoke();
                Harness.RunUntil(() => dialog == null || (int)Get(dialog, "currentPhraseIndex") > phrase && !Screen.IteractionLocked);
            }
        }
        // Reached only if done held before the budget ran out, or turned true on the last frame.
        Assert.True(done(), "the level did not get there");
    }

    public void RunToEnd()
    {
        RunUntil(() => View.IsLevelFinished);
    }

    public CellModel Cell(int x, int y)
    {
        // Single throws when no cell, or more than one cell, has these coordinates.
        return Model.cellList.Single(c => c.x == x && c.y == y);
    }

    /// <summary>
    /// The build panel's tower on an empty cell, then the confirm-build panel's yes.
    /// </summary>
    public TowerModel Build(CellModel cell, int towerId)
    {
        // Loads the panel as the build menu opens it, with the tower type at stage 1, then presses
        // yes. The result is null when the press changes nothing on the cell.
        Screen.ConfirmBuildPanel.Load(CellView(cell), Screen, TowerTypeData.itemDic[towerId], 1, true);
        return Press(Screen.ConfirmBuildPanel.YesBtn, cell);
    }

    /// <summary>
    /// The confirm-build panel's upgrade on a built cell.
    /// </summary>
    public TowerModel Upgrade(CellModel cell)
    {
        // The panel is loaded with the built tower's data and stage; the upgrade button is pressed
        // if it is shown.
        LoadTowerMenu(cell);
        return Press(Screen.ConfirmBuildPanel.UpgradeBtn, cell);
    }

    /// <summary>
    /// The confirm-build panel's sell, then yes.
    /// </summary>
    public void Sell(CellModel cell)
    {
        // The sell button comes first, then yes. Press's result is ignored, because after a sale
        // the cell holds no tower.
        LoadTowerMenu(cell);
        Screen.ConfirmBuildPanel.SellBtn.onClick.Invoke();
        Press(Screen.ConfirmBuildPanel.YesBtn, cell);
    }

    /// <summary>
    /// A tap on the cell, as the cell layer hands it to the screen.
    /// </summary>
    public void Tap(CellModel cell)
    {
        // The tap goes straight to the screen's cell handler; the wait lets any panel animation
        // finish before the next step.
        Screen.OnCellClick(CellView(cell));
        Harness.RunUntil(() => !Screen.IteractionLocked);
    }

    /// <summary>
    /// The menu that LevelGUIManager opens on a built cell.
    /// </summary>
    void LoadTowerMenu(CellModel cell)
    {
        // The cell's tower at the current local time, which the menu shows.
        var tower = cell[Time];
        Screen.ConfirmBuildPanel.Load(CellView(cell), Screen, tower.data, tower.stageNum);
    }

    /// <summary>
    /// Presses the button if it is shown and enabled (else taps the cell again, which closes the
    /// panel) and runs frames until the panel has closed; gives the tower that the press put on
    /// the cell, or null.
    /// </summary>
    TowerModel Press(Button button, CellModel cell)
    {
        // Towers are compared by reference before and after the press: a new or upgraded tower is
        // returned, and an unchanged cell gives null. For example, building on an occupied cell
        // leaves the same tower, so the result is null.
        var before = cell[Time];
        // A hidden or disabled button is not pressed. HideTowerBuildPanel closes the panel
        // instead, so the wait below still ends.
        if (button.isActiveAndEnabled)
            button.onClick.Invoke();
        else
            Screen.HideTowerBuildPanel();
        Harness.RunUntil(() => !Screen.ConfirmBuildPanel.gameObject.activeSelf);
        var after = cell[Time];
        return after != before ? after : null;
    }

    /// <summary>
    /// The cell's view, as the cell layer makes it.
    /// </summary>
    CellView CellView(CellModel cell)
    {
        // Each call makes a new CellView object holding the cell's model and this level's view.
        // Two calls for one cell give two different views, which is why the move test compares
        // models.
        var view = new GameObject("Cell").AddComponent<CellView>();
        view.levelView = View;
        view.model = cell;
        return view;
    }

    public void Set(string name, object value)
    {
        // Only properties are looked up here, including ones with non-public setters. A missing
        // name makes GetProperty return null, so the call fails.
        typeof(LevelView).GetProperty(name, Hidden).SetValue(View, value);
    }

    /// <summary>
    /// Invokes a LevelView method of either visibility by name; the arguments must match its
    /// parameters.
    /// </summary>
    public void Call(string name, params object[] args)
    {
        typeof(LevelView).GetMethod(name, Hidden).Invoke(View, args);
    }
}

public class LevelTests
{
    /// <summary>
    /// A garrison and an archer tower at the start, then a catapult and a mace as the level's
    /// money allows, on cells along the level's path.
    /// </summary>
    static readonly Dictionary<int, (int x, int y, int tower)[]> Defence = new Dictionary<int, (int, int, int)[]>
    {
        // Keyed by level id; each entry is a cell's x, y and a tower type id. Levels 32 and 33
        // share one layout.
        [32] = new[] { (4, 8, 1), (12, 5, 401), (7, 4, 3), (3, 4, 5) },
        [33] = new[] { (4, 8, 1), (12, 5, 401), (7, 4, 3), (3, 4, 5) },
        [35] = new[] { (5, 7, 1), (1, 6, 401), (8, 6, 3), (11, 2, 5) },
        [41] = new[] { (6, 4, 1), (10, 4, 401), (10, 7, 3), (14, 7, 5) },
    };

    /// <summary>
    /// With upgrades, the first towers then go up a stage each as the money allows.
    /// </summary>
    internal static LevelRun Defend(int levelId, int heroId = 1, int upgrades = 0)
    {
        // The first two towers are built before SkipWave starts the level and the speed is raised.
        // Each later tower waits until the level's money reaches its stage-0 silver price.
        // Upgrades then take the first entries in list order, including those built before the
        // start; each waits for its stage-1 silver price. With upgrades 2, the first two towers go
        // to stage 2.
        var run = LevelRun.Play(levelId, heroId);
        var towers = Defence[levelId];
        // The results of the opening builds are not checked; the later builds must succeed.
        run.Build(run.Cell(towers[0].x, towers[0].y), towers[0].tower);
        run.Build(run.Cell(towers[1].x, towers[1].y), towers[1].tower);
        run.View.SkipWave();
        run.View.Speed = LevelView.FAST_SPEED;
        foreach (var (x, y, tower) in towers.Skip(2))
        {
            // Fails through RunUntil's assert if the money does not reach the price within 300
            // seconds of frames.
            run.RunUntil(() => run.Money >= TowerTypeData.itemDic[tower].price[0].Silver);
            Assert.NotNull(run.Build(run.Cell(x, y), tower));
        }
        foreach (var (x, y, tower) in towers.Take(upgrades))
        {
            run.RunUntil(() => run.Money >= TowerTypeData.itemDic[tower].price[1].Silver);
            Assert.NotNull(run.Upgrade(run.Cell(x, y)));
        }
        run.RunToEnd();
        return run;
    }

    [Fact]
    public void ALevelIsWonWhenTheTowersSoldiersAndHeroKillEveryEnemyOfEveryWave()
    {
        // A level 35 win with the default hero 1, which the damage key h_1 refers to.
        Harness.StartGame();

        var run = Defend(35);

        Assert.True(run.Won);
        // Level 35's three waves spawn at 10, 310 and 610 seconds of local time, and each wave has
        // enemies.
        Assert.Equal(new[] { 10f, 310f, 610f }, run.Model.waveList.Select(w => w.spawnTime));
        Assert.All(run.Model.waveList, w => Assert.NotEmpty(w.enemyList));
        Assert.Equal(run.Model.data.enemyList.Count, run.Model.KilledCount);
        Assert.Equal(run.Model.data.baseMaxHp, run.BaseHealth);
        // Each tower, and at least one soldier, dealt damage. The tower's title is the failure
        // message.
        Assert.All(run.Model.towerList, t => Assert.True(run.Model.damageByUnit.ContainsKey(t.Id), t.data.Title));
        Assert.Contains(run.Model.soldierDic.Keys, run.Model.damageByUnit.ContainsKey);
        Assert.True(run.Model.damageByUnit.ContainsKey("h_1"));
        // The completion time falls within the last 5 seconds of local time before the run
        // stopped.
        Assert.InRange(run.Model.CompleteLevel, run.Time - 5, run.Time);
        Assert.Equal(35, Main.Instance.LastCompleteLevel);
    }

    [Fact]
    public void ALevelIsLostWhenTheEnemiesThatGetThroughDestroyTheBase()
    {
        Harness.StartGame();
        // No towers are built, so every enemy gets through.
        var run = LevelRun.Play(33);
        run.View.SkipWave();

        run.RunToEnd();

        // The first enemy to die was not killed by the defence, so it reached the base; the level
        // ended at its death time, to two decimal places.
        var first = run.Model.enemyDic.Values.OrderBy(e => e.DeathTime).First();
        Assert.False(run.Won);
        Assert.False(first.WillBeKilled);
        Assert.Equal(first.DeathTime, run.Model.CompleteLevel, 2);
        Assert.Equal(0, run.BaseHealth);
        Assert.Equal(0, Main.Instance.LastCompleteLevel);
    }

    [Fact]
    public void ATowerIsBuiltUpgradedAndSoldWithTheLevelsMoneyOnlyOnAFreeCell()
    {
        Harness.StartGame();
        // Level 32 starts with 220 money. The archer tower (401) costs 60 and its upgrade costs
        // 100.
        var run = LevelRun.Play(32);
        var cell = run.Cell(7, 4);

        Assert.NotNull(run.Build(cell, 401));
        // A second build on the occupied cell changes nothing, so it gives null and leaves the
        // money unchanged.
        Assert.Null(run.Build(cell, 3));
        Assert.Equal(220 - 60, run.Money);
        run.Frame(1);
        Assert.Equal(2, run.Upgrade(cell).stageNum);
        // The second upgrade gives null; at stage 2 the panel leaves the cell's tower unchanged.
        Assert.Null(run.Upgrade(cell));
        // The mace tower (5) costs 70, so the 60 left cannot pay for it.
        Assert.Null(run.Build(run.Cell(3, 4), 5));
        Assert.Equal(160 - 100, run.Money);
        run.Frame(1);
        run.Sell(cell);
        Assert.Null(cell[run.Time]);
        // The sale returns 30 and 50, half of the 60 and the 100 paid, so the balance is 60 + 80 =
        // 140.
        Assert.Equal(60 + 30 + 50, run.Money);
        Assert.NotNull(run.Build(run.Cell(3, 4), 5));
        Assert.Equal(140 - 70, run.Money);

        // A tap on another tower while a tower's menu is open moves the menu there.
        Assert.NotNull(run.Build(cell, 401));
        // With the mace tower's menu open, a tap on the archer's cell leaves the panel open and
        // moves it to that cell.
        run.Tap(run.Cell(3, 4));
        run.Tap(cell);
        Assert.True(run.Screen.ConfirmBuildPanel.gameObject.activeSelf);
        Assert.Same(cell, ((CellView)Get(run.Screen.ConfirmBuildPanel, "cell")).model);
    }

    [Fact]
    public void TheHeroAndABarracksRallyFlagMoveOnlyToPointsByThePathWithinReach()
    {
        Harness.StartGame();
        var run = LevelRun.Play(32, heroId: 1);
        var cell = run.Cell(3, 4);
        run.Build(cell, 1);
        run.Frame(1);
        var heroFlag = new Vector3(600, 416);
        var rallyFlag = new Vector3(300, 416);

        // A hero flag far from the path is refused.
        Assert.False(run.Controller.MoveHeroFlag(run.Time, new Vector3(600, 700)));
        Assert.True(run.Controller.MoveHeroFlag(run.Time, heroFlag));
        // For the barracks at (3, 4), a point off the path and a point on the path but too far
        // away are refused; (300, 416) is accepted.
        Assert.False(run.Controller.MoveTowerFlag(run.Time, cell, new Vector3(224, 200)));
        Assert.False(run.Controller.MoveTowerFlag(run.Time, cell, new Vector3(500, 416)));
        Assert.True(run.Controller.MoveTowerFlag(run.Time, cell, rallyFlag));
        // Ten seconds let the hero reach the flag exactly and the two soldiers gather within 32
        // units of the rally point.
        run.Frame(10);

        Assert.Equal(heroFlag, run.Model.GetHero(run.Time).GetPosition(run.Time));
        Assert.Equal(rallyFlag, cell.soldierPoint);
        Assert.Equal(2, run.Model.soldierDic.Count);
        Assert.All(run.Model.soldierDic.Values, s => Assert.InRange((s.GetPosition(run.Time) - rallyFlag).magnitude, 0, 32));
    }

    [Fact]
    public void ABoostFromTheStockIsSpentAndAppliedAtThePointChosen()
    {
        var player = Harness.StartGame().player;
        // The player gets 20 of currency 2 and buys both boosts at the market before the level
        // starts.
        player.ManualApplyCurrencyDrop(2, 20);
        var rock = BuffTypeData.itemDic[BuffTypeData.HolyRockId];
        var offering = BuffTypeData.itemDic[BuffTypeData.OffertoryId];
        Assert.True(player.Buy(rock, "market"));
        Assert.True(player.Buy(offering, "market"));
        var run = LevelRun.Play(32);
        run.View.SkipWave();
        // Wait until three enemies are on the field, then aim at e_1's position. hit collects the
        // enabled enemies within 128 units of that point.
        run.RunUntil(() => run.Model.enemyDic.Values.Count(e => e.IsEnabled(run.Time)) == 3);
        var point = run.Model.enemyDic["e_1"].GetPosition(run.Time);
        var hit = run.Model.enemyDic.Values.Where(e => e.IsEnabled(run.Time) && (e.GetPosition(run.Time) - point).magnitude <= 128).ToList();

        // Boost 2 aimed at a point off the path is refused.
        Assert.False(run.Controller.ApplyBuff(run.Time, BuffTypeData.itemDic[2], new Vector3(600, 700)));
        Assert.True(run.Controller.ApplyBuff(run.Time, rock, point));
        // The achievement count and the stock decrease are called directly after the controller
        // applies the rock.
        run.View.AchieveUseBuff(rock.id);
        player.Decrease(rock);
        // The level's boost bar holds the boosts that the level lists; the offering's button
        // applies it at once.
        var bar = run.Screen.BuffPanel.ItemList;
        Assert.Equal(new[] { 10, 12 }, bar.Where(item => !item.data.IsAbility).Select(item => item.data.id).OrderBy(id => id));
        // The money is read before the offering's button is pressed, so the 100 it adds can be
        // checked.
        int money = run.Money;
        bar.Single(item => item.data == offering).Button.onClick.Invoke();
        run.Frame();

        Assert.Equal(0, player.Model.GetCurrentCount(rock));
        Assert.Equal(0, player.Model.GetCurrentCount(offering));
        Assert.Equal(new[] { 10, 12 }, player.Model.usedBuffType);
        Assert.Equal(money + 100, run.Money);
        // No barracks were built, so there are no soldiers; exactly the enemies in hit die.
        Assert.Empty(run.Model.soldierDic);
        Assert.NotEmpty(hit);
        Assert.Equal(hit, run.Model.enemyDic.Values.Where(e => e.IsKilled(run.Time)));
    }

    [Fact]
    public void TheNextWaveIsCalledEarlyAndTimeRunsAtTheChosenSpeedUntilPaused()
    {
        var main = Harness.StartGame();
        var run = LevelRun.Play(32);
        // Before the first wave is called, a frame moves no time and no enemies exist.
        run.Frame(1);
        Assert.Equal(0, run.Time);
        Assert.Empty(run.Model.enemyDic);

        run.View.SkipWave();
        Assert.True(run.View.IsLevelStarted);
        // Calling the first wave starts the level and spawns its five enemies.
        Assert.Equal(5, run.Model.enemyDic.Count);
        run.Frame(1);
        Assert.Equal(LevelView.NORMAL_SPEED, run.Time, 3);
        run.View.Speed = LevelView.FAST_SPEED;
        run.Frame(1);
        run.View.PauseGame();
        run.Frame(1);
        // The paused frame adds nothing, so time holds one normal-speed second plus one fast-speed
        // second.
        Assert.Equal(LevelView.NORMAL_SPEED + LevelView.FAST_SPEED, run.Time, 3);
        run.View.UnPauseGame();
        run.RunUntil(() => run.Time >= 120);
        int money = run.Money;
        float called = run.Time;

        // Calling the second wave early at time called makes that its spawn time, adds its enemies
        // for 15 in all and pays between 3 and 20 money.
        run.View.SkipWave();
        run.Frame();

        Assert.Equal(called, run.Model.waveList[1].spawnTime);
        Assert.Equal(15, run.Model.enemyDic.Count);
        Assert.InRange(run.Money - money, 3, 20);
        Assert.Equal(1, main.player.Model.achievementDic[4].currentValue);
    }

    [Fact]
    public void AWinSavesTheLevelByModeAppliesItsDropThenTheSecondDropAndOpensTheNextLocation()
    {
        var main = Harness.StartGame();
        var model = main.player.Model;
        // The second location opens only after the first win here.
        Assert.False(model.IsLocationOpen(2));

        Assert.True(Defend(32).Won);

        Assert.Equal(new[] { true, false, false }, model.LocationDict[1].levelCompleteList);
        // After the first win of 32, the gold stands 60 to 69 above 550, and one of currency 3,
        // one fragment and 30 hero experience are granted.
        Assert.InRange(model.currencyDict[5], 550 + 60, 550 + 69);
        Assert.Equal(1, model.currencyDict[3]);
        Assert.Equal(1, model.fragmentDict.Values.Sum());
        Assert.Equal(30, model.heroUpgrade[1].exp);
        Assert.True(model.IsLocationOpen(2));
        // Polls the server's kept save until this player's first level-complete flag is true.
        Harness.RunUntil(() => (bool?)JObject.Parse(Harness.Server.Kept()).SelectToken("saves." + SharedPrefs.UniqueId + ".levelComplete[0].levelComplete[0]") == true);
        int gold = model.currencyDict[5];

        Assert.True(Defend(32).Won);
        Assert.True(Defend(33).Won);

        // A repeat win of 32 and the first win of 33 together add 20 plus a 70 to 79 range of
        // gold, one more of currency 3 and 3 + 30 experience.
        Assert.InRange(model.currencyDict[5], gold + 20 + 70, gold + 20 + 79);
        Assert.Equal(2, model.currencyDict[3]);
        Assert.Equal(30 + 3 + 30, model.heroUpgrade[1].exp);
        Assert.Equal(new[] { true, true, false }, model.LocationDict[1].levelCompleteList);
    }

    [Fact]
    public void ALossCountsTowardsTheLoseOfferUntilTheLocationIsComplete()
    {
        var model = Harness.StartGame().player.Model;

        // Two undefended runs of level 32 at fast speed, each lost.
        for (int i = 0; i < 2; i++)
        {
            var run = LevelRun.Play(32);
            run.View.SkipWave();
            run.View.Speed = LevelView.FAST_SPEED;
            run.RunToEnd();
            Assert.False(run.Won);
        }
        // The two losses are counted under level 32; the win below clears the list.
        Assert.Equal(2, model.currentData.levelLose.Single(l => l.id == 32).count);
        Assert.True(Defend(32).Won);
        Assert.Empty(model.currentData.levelLose);
        var lost = LevelRun.Play(33);
        lost.View.SkipWave();
        // After that win, a loss on level 33 adds no entry.
        lost.RunToEnd();

        Assert.False(lost.Won);
        Assert.Empty(model.currentData.levelLose);
    }

    [Fact]
    public void TheFirstLossOffersTheLastChanceWhichForItsPriceRestoresTheBaseAndTheLevelGoesOn()
    {
        var player = Harness.StartGame().player;
        var run = LevelRun.Play(32);
        run.View.SkipWave();
        run.View.Speed = LevelView.FAST_SPEED;
        run.RunToEnd();
        Assert.False(run.Won);
        // The loss time is kept to check the base's history and the later end against it.
        float death = run.Model.CompleteLevel;

        // LevelGUIManager's offer on the first loss: its buy button, without the price, then with it.
        var offer = UnityEngine.Object.FindObjectOfType<LastChancePanel>();
        Harness.RunUntil(() => !run.Screen.IteractionLocked);
        var buy = (Button)Get(offer, "buyBtn");
        // Without the price in the player's currency 2, the buy button leaves the level finished.
        buy.onClick.Invoke();
        Assert.True(run.View.IsLevelFinished);
        // With 10 of currency 2, the buy goes through, the panel closes and the balance drops to
        // 0, so the price is 10.
        player.ManualApplyCurrencyDrop(2, 10);
        buy.onClick.Invoke();
        Harness.RunUntil(() => offer == null);
        run.Frame();

        Assert.Equal(0, player.Model.currencyDict[2]);
        Assert.False(run.View.IsLevelFinished);
        // The base's history shows full health just after the loss time, and the level's end now
        // lies ahead of local time.
        Assert.Equal(run.Model.data.baseMaxHp, run.Model.baseHealthHistory[death - LevelView.NORMAL_SPEED + 0.1f]);
        Assert.True(run.BaseHealth > 0);
        Assert.True(run.Model.CompleteLevel > run.Time);

        // With no towers the enemies still on the field reach the base again: the lose panel.
        run.Won = null;
        run.RunToEnd();
        Assert.False(run.Won);
        Assert.True(run.Model.CompleteLevel > death);
        Assert.NotNull(UnityEngine.Object.FindObjectOfType<LoseLevelPanel>());
    }

    [Fact]
    public void TheLevelCountsItsAchievementsAndReportsTheOnesCompleted()
    {
        var achievements = Harness.StartGame().player.Model.achievementDic;
        var run = Defend(35);

        // Achievements are fed by hand with each killed enemy, in order of death.
        var killed = run.Model.enemyDic.Values.Where(e => e.WillBeKilled).OrderBy(e => e.DeathTime).ToList();
        foreach (var enemy in killed) run.View.AchieveEnemyDeath(enemy);

        var catapult = run.Model.towerList.Single(t => t.data.Id == 3);
        var archer = run.Model.towerList.Single(t => t.data.Id == 401);
        Assert.Equal(4, achievements[5].currentValue);
        Assert.Equal(1, achievements[21].currentValue);
        // The counters match the kills: all kills, flying kills, catapult kills, and kills by the
        // archer tower or any soldier.
        Assert.Equal(killed.Count, achievements[1].currentValue);
        Assert.Equal(killed.Count(e => e.Data.IsFlying), achievements[3].currentValue);
        Assert.Equal(killed.Count(e => e.KillerId == catapult.Id), achievements[12].currentValue);
        Assert.Equal(killed.Count(e => e.KillerId == archer.Id || run.Model.soldierDic.ContainsKey(e.KillerId)), achievements[19].currentValue);
        // Of the achievements, only id 1 was reported completed during the run.
        Assert.Equal(new[] { 1 }, run.Achieved);
    }

    [Fact]
    public void APlayedLevelIsSavedAsAReplayThatPlaysBackAndThatTheBotBuildsFrom()
    {
        var main = Harness.StartGame();
        var played = Defend(41, upgrades: 2);
        // Remembers whether the replay folder existed, so cleanup removes it only if this test
        // made it.
        bool hadFolder = Directory.Exists(ReplayManager.DirectoryPath);
        ReplayManager.SaveReplay("41", played.Model);
        try
        {
            Assert.True(ReplayManager.IsReplayExist(41));
            // The player's data is serialized before the replay and the bot run, to show that
            // neither changes it.
            string progress = JsonUtility.ToJson(main.player.Model.currentData);

            main.LoadReplayScene(41, "41");
            var replay = LevelRun.Start();
            // The replay rebuilds the towers at the stages they had in play.
            Assert.Equal(played.Model.towerList.Select(t => t.stageNum), replay.Model.towerList.Select(t => t.stageNum));
            // Each shot aims at the unit that it hit in play, the hero included.
            foreach (var trace in played.Model.Serialize().fireTraceDic)
                for (int i = 0; i < trace.shootTimeList.Length; i++)
                    Assert.Equal(trace.targetList[i], replay.Model.fireTraceDic[trace.id].GetTarget(trace.shootTimeList[i] + 0.001f)?.Id);
            // The replay is run at fast speed and unpaused before it plays to its end.
            replay.View.Speed = LevelView.FAST_SPEED;
            replay.View.UnPauseGame();
            replay.RunToEnd();

            Assert.True(replay.Won);
            Assert.Equal(played.Model.CompleteLevel, replay.Model.CompleteLevel);
            Assert.Equal(played.Model.KilledCount, replay.Model.KilledCount);
            Assert.Equal(progress, JsonUtility.ToJson(main.player.Model.currentData));

            // The bot plays level 41 with hero 1 and must build the same towers, on the same
            // cells, at the same stages as the recorded run.
            var bot = LevelRun.Play(41, 1, LevelModel.PlayMode.Bot);
            bot.View.SkipWave();
            bot.View.Speed = LevelView.FAST_SPEED;
            bot.RunToEnd();

            Assert.Equal(played.Model.towerList.Select(t => (t.cell.x, t.cell.y, t.data.Id, t.stageNum)), bot.Model.towerList.Select(t => (t.cell.x, t.cell.y, t.data.Id, t.stageNum)));
            Assert.True(bot.Won);
            Assert.Equal(progress, JsonUtility.ToJson(main.player.Model.currentData));
        }
        finally
        {
            // Runs whatever the outcome, so the replay file does not carry over to later tests.
            File.Delete(ReplayManager.DirectoryPath + "41.txt");
            if (!hadFolder) Directory.Delete(ReplayManager.DirectoryPath);
        }
    }
}
