/*
 * Runs one level's presentation on a local clock. Start builds a LevelModel, either from a replay
 * or from the player's hero setup, and creates a LevelController except in replay mode. It then
 * bakes the static field into a sprite. Each Update advances LocalTime by frame time × Speed ×
 * pause, lets the controller bring the model to that time, creates and redraws every layer, and
 * raises the events the UI listens to. Clicks come in through FindOnCell and the buff-area
 * methods. The end of the level, wave changes and restarts are logged together with the base
 * health kept in waveLiveList, and achievement progress is pushed to the player as events happen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LevelView : MonoBehaviour
{
    /// <summary>
    /// This is also the time scale: at normal speed LocalTime gains NORMAL_SPEED units per real
    /// second. Dividing by it gives seconds (250 → 25), and ±NORMAL_SPEED is a one-second window.
    /// </summary>
    public const float NORMAL_SPEED = 10;
    /// <summary>
    /// Five times normal speed, which is 50 time units per real second.
    /// </summary>
    public const float FAST_SPEED = NORMAL_SPEED * 5;

    /// <summary>
    /// Raised from Start with the model's text and the location description.
    /// </summary>
    public System.Action<string, string> OnLevelChange;
    public System.Action<int> OnMoneyChange;                        // money
    public System.Action OnOffertory;
    public System.Action OnIndulgents;
    public System.Action<CellView> OnCellClick;
    public System.Action<int, int> OnEnemyHistoryChange;            // enemy
    public System.Action<int, int> OnBaseHPHistoryChange;           // HP
    public System.Action<float> OnLevelTimeProgressChange;          // level time progress
    public System.Action<int> OnLevelDurationChange;                // level duration
    public System.Action<WaveModel> OnCurrentWaveInfoChange;
    public System.Action<WaveModel, float> OnNextWaveInfoChange;
    public System.Action OnLevelStart;
    public System.Action OnLevelWin;      // Win
    public System.Action<int, int> OnLevelLose; // Lose
    public System.Action OnApplyBuff;
    public System.Action<int> OnCompleteAchievement;
    public System.Action OnLoadFinish;
    public System.Action<int> OnEnemyKilled;
    public System.Action OnSoldierFlagSet;
    public System.Action OnHeroSetFlag;

    /// <summary>
    /// Holds the scene's layer components, looked up once from the LevelView's transform.
    /// </summary>
    public class LayersContainer
    {
        public readonly CellLayerView cell;
        public readonly TowerLayerView tower;
        public readonly FireTraceLayerView fireTrace;
        public readonly EnemyLayerView enemy;
        public readonly ObjectLayerView objects;
        public readonly SoldierLayerView soldier;
        public readonly HeroLayerView hero;
        public readonly BlowLayerView blow;
        public readonly CameraLayerView camera;
        public readonly PathLayerView path;
        public readonly Transform defaults;

        /// <summary>
        /// Each layer is the first matching component that GetComponentInChildren finds on the
        /// parent or its children. defaults is the direct child named DefaultLayer, or null if
        /// there is no such child.
        /// </summary>
        public LayersContainer(Transform parentTransform)
        {
            cell = parentTransform.GetComponentInChildren<CellLayerView>();
            tower = parentTransform.GetComponentInChildren<TowerLayerView>();
            fireTrace = parentTransform.GetComponentInChildren<FireTraceLayerView>();
            enemy = parentTransform.GetComponentInChildren<EnemyLayerView>();
            objects = parentTransform.GetComponentInChildren<ObjectLayerView>();
            soldier = parentTransform.GetComponentInChildren<SoldierLayerView>();
            hero = parentTransform.GetComponentInChildren<HeroLayerView>();
            blow = parentTransform.GetComponentInChildren<BlowLayerView>();
            camera = parentTransform.GetComponentInChildren<CameraLayerView>();
            path = parentTransform.GetComponentInChildren<PathLayerView>();
            defaults = parentTransform.Find("DefaultLayer");
        }

        /// <summary>
        /// Looks the id up in the tower, hero, soldier and enemy layers, in that order, and returns
        /// the first hit, or null when no layer has it.
        /// </summary>
        public GunnerView GetUnitView(string itemId)
        {
            GunnerView support;

            // tower
            support = tower[itemId];

            if (support != null)
            {
                return support;
            }

            // hero
            support = hero[itemId];

            if (support != null)
            {
                return support;
            }

            // soldier
            support = soldier[itemId];

            if (support != null)
            {
                return support;
            }

            // enemy 
            support = enemy[itemId];

            if (support != null)
            {
                return support;
            }

            return null;
        }
    }

    public bool IsLevelStarted { get; set; }
    public bool IsLevelFinished { get; set; }

    /// <summary>
    /// Level time in model units; Update advances it and clamps it so it never goes below 0.
    /// </summary>
    public float LocalTime { get; private set; }
    public float Speed { get; set; }

    public BuffTypeData CurrentBuff { get; set; }
    public float FinishTime { get; private set; }
    public GameObject BuffArea { get; private set; }
    public GameObject Cross { get; private set; }

    /// <summary>
    /// The wave CheckNewWaveGenerated saw last, kept so the next change can be detected.
    /// </summary>
    private WaveModel lastFrameGeneratedWave;
    /// <summary>
    /// Multiplier on the clock, 0 when paused and 1 when running. It starts at 0, so time stands
    /// still until UnPauseGame is called.
    /// </summary>
    private float pause;
    private GameObject heroSelect;
    private GameObject cellSelect;
    public FlagView HeroFlag { get; set; }

    public LayersContainer Layers { get; private set; }

    public LevelController Controller { get; private set; }

    public LevelModel Model;

    WaveModel currentWave;
    /// <summary>
    /// The last clicked cell that had content at that time; the next soldier-flag placement moves
    /// this barrack's flag.
    /// </summary>
    CellView _barrackCell;
    /// <summary>
    /// The last buff position, set by MoveBuffArea or FindOnCell; HideBuffArea applies the buff
    /// here.
    /// </summary>
    Vector3 _buffAreaPos;

    void Awake()
    {
        // Built in Awake so that Layers is ready before Start runs.
        Layers = new LayersContainer(this.transform);
    }

    void Start()
    {
        // Without the Main singleton the level is not loaded here and does not run in Update.
        if (Main.Instance == null) return;

        if (Main.Instance.LevelMode == LevelModel.PlayMode.Replay)
        {
            Model = new LevelModel(ReplayManager.ParseReplay<LevelModelReplay>(Main.Instance.ReplayTitle));
        }
        else
        {
            HeroTypeData hero;
            int lvl = 0;
            List<AbilityData> abilityList = new List<AbilityData>();

            HeroTypeData.HeroTypeDic.TryGetValue(Main.Instance.HeroId, out hero);

            if (hero != null)
            {
                PlayerModel.HeroUpgrade upgrade;
                Main.Instance.player.Model.heroUpgrade.TryGetValue(Main.Instance.HeroId, out upgrade);
                // The stored upgrade level is one-based; with no upgrade, lvl stays 0.
                if (upgrade != null) lvl = upgrade.Level - 1;

                // Ids count only abilities that have an upgrade modificator. With three abilities
                // and none for the second, the others get ids 1 and 2.
                int id = 1;
                foreach (var a in hero.abilityList)
                {
                    ModificatorTypeData mdf = Main.Instance.player.Model.GetHeroUpgradeModificator(hero, a);
                    if (mdf == null) continue;
                    abilityList.Add(new AbilityData(id, mdf));
                    id++;
                }
            }
            Model = new LevelModel(Main.Instance.LevelId, Main.Instance.LevelMode, Main.Instance.HeroId, lvl, abilityList);
        }

        // A replay has no controller; only the parsed model is shown.
        if (Main.Instance.LevelMode != LevelModel.PlayMode.Replay)
        {
            Controller = new LevelController(Model);
            Controller.Start(Main.Instance.LevelMode == LevelModel.PlayMode.Bot);
        }

        // Cells and objects must exist before CreateFieldTexture renders the camera, because that
        // render becomes the cell layer's sprite. Afterwards the object layer is destroyed and the
        // cell layer is turned off.
        Layers.cell.CreateAll(this);
        Layers.objects.CreateAll(this);
        Layers.camera.Load();
        CreateFieldTexture();
        Layers.objects.TurnOff();
        Layers.cell.TurnOff();
        if (LocationData.GetLocationByLevel(Model.data.id).effect == LocationData.EffectType.Night)
        {
            this.Layers.cell.SetNight();
        }
        Layers.hero.Create();

        UpdateLevelView();
        UpdateMoneyView();
        UpdateWaveView();

        // Sent after UpdateWaveView so that listeners start with no current wave.
        if (OnCurrentWaveInfoChange != null) OnCurrentWaveInfoChange(null);

        UpdateStatsView(this.LocalTime);

        Main.Instance.TrySendRegLog();
        if (OnLoadFinish != null) OnLoadFinish();

        Main.Instance.player.AddEnemyAvailable(Model.data);
        Main.Instance.LogManager.ProcessLevelStartLog(Model.data.id);

        Debug.LogFormat("Start Level id {0}", Model.data.id);
    }

    void Update()
    {
        if (Main.Instance == null) return;
        // Outside replay mode, frames that come before Start has built the controller are skipped.
        if (Controller == null && Main.Instance.LevelMode != LevelModel.PlayMode.Replay) return;

        // At Speed 10 and pause 1, a 0.1 s frame adds 1 unit; while paused, the time does not
        // change.
        LocalTime += Time.deltaTime * Speed * pause;
        if (LocalTime < 0) LocalTime = 0;

        // The controller brings the model up to LocalTime before any view reads it.
        if (Main.Instance.LevelMode != LevelModel.PlayMode.Replay) Controller.Update(LocalTime);

        // First creates views for entities the model has added, then raises the UI events, then
        // redraws every layer at the new time.
        Layers.tower.CreateAll();
        Layers.fireTrace.CreateAll();
        Layers.soldier.CreateAll();
        Layers.enemy.CreateAll();
        CreateAbilityView(Model);

        UpdateMoneyView();
        UpdateStatsView(this.LocalTime);
        UpdateTimeProgressView();
        UpdateWaveView();
        CheckNewWaveGenerated();

        Layers.path.DrawState();
        Layers.enemy.DrawState();
        Layers.fireTrace.DrawState();
        Layers.soldier.DrawState();
        Layers.hero.DrawState();
        Layers.tower.DrawState();
        Layers.cell.DrawState();
        Layers.blow.DrawState();

        // The second argument is 0.5 at normal speed or below, and 0.2 when faster.
        SoundView.Instance.SetFrame(LocalTime, Speed <= NORMAL_SPEED ? 0.5f : .2f);
    }

    /// <summary>
    /// Abilities that have already been shown, so each one plays at most once.
    /// </summary>
    private readonly List<AbilityModel> playedAbilityList = new List<AbilityModel>(20);

    /// <summary>
    /// Shows abilities whose fire time lies within NORMAL_SPEED of LocalTime; at LocalTime 100 that
    /// means fireTime strictly between 90 and 110. It returns early once the played list is as long
    /// as the model's ability list.
    /// </summary>
    public void CreateAbilityView(LevelModel model)
    {
        if (playedAbilityList.Count >= model.abilityList.Count) return;

        foreach (AbilityModel a in model.abilityList)
        {
            if (playedAbilityList.Contains(a)) continue;

            if (LocalTime - LevelView.NORMAL_SPEED < a.fireTime && a.fireTime < LocalTime + LevelView.NORMAL_SPEED)
            {
                CreateAbilityView(a);
            }
        }
    }

    /// <summary>
    /// Only the four buff kinds handled here are recorded as played; any other ability is checked
    /// again on later frames.
    /// </summary>
    private void CreateAbilityView(AbilityModel model)
    {
        if (BuffTypeData.HollyBooze.Any((buffId) => model.buffId == buffId))
        {
            SoundView.Instance.Booze(model.fireTime);
            Layers.blow.CreateBooze(model);
            AchieveByGroup(AchievementData.USE_HOLY_LIQUOR_GROUP_ID);

            playedAbilityList.Add(model);
        }
        else if (model.buffId == BuffTypeData.OffertoryId)
        {
            playedAbilityList.Add(model);
            OnOffertory();
        }
        else if (model.buffId == BuffTypeData.IndulgentsId)
        {
            playedAbilityList.Add(model);
            OnIndulgents();
        }
        else if (model.buffId == BuffTypeData.ArchangelId)
        {
            playedAbilityList.Add(model);
            Layers.blow.CreateArchangel(model);
        }
    }

    public void UpdateMoneyView()
    {
        // Money is read at LocalTime and checked against the silver achievement group on every
        // call.
        int totalMoney = Model.inventory.GetSoftMoney(LocalTime);
        if (OnMoneyChange != null) OnMoneyChange(totalMoney);

        AchieveMoney(totalMoney);
    }

    private void UpdateLevelView()
    {
        LocationData location = LocationData.GetLocationByLevel(Model.data.id);
        if (OnLevelChange != null) OnLevelChange(Model.ToString(), location.description);
    }

    private void UpdateTimeProgressView()
    {
        // Progress as a ratio, e.g. 300 / 1200 = 0.25. FinishTime was refreshed by UpdateStatsView
        // earlier in the same Update.
        if (OnLevelTimeProgressChange != null) OnLevelTimeProgressChange(LocalTime / FinishTime);
    }

    /// <summary>
    /// Reads the kill count and the base health at the given time, and checks for the end of the
    /// level before raising the stats events. The HP event pairs the current health with the
    /// history's maximum.
    /// </summary>
    private void UpdateStatsView(float localTime)
    {
        FinishTime = Model.CompleteLevel;
        int killedCount = Model.KilledCount;
        int baseHealth = (int)Model.baseHealthHistory[localTime];

        this.CheckIsLevelFinished(baseHealth);

        if (OnEnemyHistoryChange != null) OnEnemyHistoryChange(killedCount, Model.enemyDic.Count);
        if (OnBaseHPHistoryChange != null) OnBaseHPHistoryChange(baseHealth, (int)Model.baseHealthHistory.maxValue);
        if (OnLevelDurationChange != null) OnLevelDurationChange((int)FinishTime);
    }

    /// <summary>
    /// Raises the current-wave event only when the wave changes, and raises the next-wave event on
    /// every call with a countdown in seconds. Before the level starts, it shows the first wave
    /// with 10. While the current wave is still spawning enemies, the countdown is 0. Otherwise it
    /// is the rounded time to the next wave, e.g. spawnTime 300 at LocalTime 243 gives 5.7 → 6, or
    /// 0 when no wave is left.
    /// </summary>
    private void UpdateWaveView()
    {
        var wave = Model.GetCurrentWave(LocalTime);

        if (wave != currentWave && OnCurrentWaveInfoChange != null)
        {
            OnCurrentWaveInfoChange(wave);
        }

        currentWave = wave;

        if (OnNextWaveInfoChange != null)
        {
            WaveModel nextWave = Model.FirstWave;
            float remains = 0;

            if (IsLevelStarted)
            {
                nextWave = Model.GetNextWave(LocalTime);

                if (currentWave != null && currentWave.LastEnemyBirth(Model) >= LocalTime)
                {
                    remains = 0;
                }
                else if (nextWave != null)
                {
                    remains = Mathf.RoundToInt((nextWave.spawnTime - LocalTime) / NORMAL_SPEED);
                }
                else
                {
                    remains = 0;
                }
            }
            else
            {
                remains = NORMAL_SPEED;
            }

            OnNextWaveInfoChange(nextWave, remains);
        }
    }

    /// <summary>
    /// Base health recorded at each wave change after the first, at the end of the level and at
    /// restart; it is sent with the finish and restart logs.
    /// </summary>
    readonly List<int> waveLiveList = new List<int>(5);

    /// <summary>
    /// Its body runs once per level: it waits for FakeWin or for LocalTime to reach CompleteLevel,
    /// then sets IsLevelFinished. Health above 0 is a win, which is saved, logged and checked for
    /// achievements, and BreakLevelLose is called on the bank action. Health of 0 or below is a
    /// loss, which reports the remaining waves and the enemies still alive and calls
    /// AppendLevelLose.
    /// </summary>
    private void CheckIsLevelFinished(int baseHealth)
    {
        if (IsLevelFinished) return;
        if (!Model.FakeWin && LocalTime < Model.CompleteLevel) return;

        waveLiveList.Add(baseHealth);
        // Seconds at normal speed: a LocalTime of 250 gives 25.
        int lvlTime = (int)(LocalTime / LevelView.NORMAL_SPEED);
        IsLevelFinished = true;

        if (baseHealth > 0)
        {
            Main.Instance.LogManager.ProcessLevelCompleteLog(Model.data.id, Model.GetBuildTowerList(Main.Instance.player.Model.choosedTowerList),
                Model.GetBuildTowerStageList(Main.Instance.player.Model.choosedTowerList), waveLiveList.ToArray(), baseHealth, lvlTime, new ResourceData(Main.Instance.ChestDropList));
            Main.Instance.player.SaveLevelComplete(Model, baseHealth, lvlTime);
            Main.Instance.LastCompleteLevel = Model.data.id;

            if (OnLevelWin != null) OnLevelWin();
            CheckAchieve();
            Main.Instance.player.Model.BankAction.BreakLevelLose(Model.data.id);
        }
        else
        {
            Main.Instance.LastCompleteLevel = 0;
            if (OnLevelLose != null) OnLevelLose(Model.GetFutureWaves(LocalTime).Count, Model.EnemyCount - Model.KilledCount);
            Main.Instance.LogManager.ProcessLevelFailLog(Model.data.id, Model.GetBuildTowerList(Main.Instance.player.Model.choosedTowerList),
                Model.GetBuildTowerStageList(Main.Instance.player.Model.choosedTowerList), waveLiveList.ToArray(), baseHealth, lvlTime);
            Main.Instance.player.Model.BankAction.AppendLevelLose(Model.data.id);
        }
    }

    /// <summary>
    /// Records base health whenever the current wave changes. The first wave is skipped, so the
    /// list starts with the health at the second wave's start.
    /// </summary>
    private void CheckNewWaveGenerated()
    {
        WaveModel wave = Model.GetCurrentWave(LocalTime);
        if (wave == null) return;
        if (wave == lastFrameGeneratedWave) return;

        if (lastFrameGeneratedWave != null)
        {
            int baseHealth = (int)Model.baseHealthHistory[LocalTime];
            waveLiveList.Add(baseHealth);
        }

        lastFrameGeneratedWave = wave;
    }

    /// <summary>
    /// Logs a restart with the current health appended, using the same seconds conversion as the
    /// finish log.
    /// </summary>
    public void OnRestartLevel()
    {
        int baseHealth = (int)Model.baseHealthHistory[LocalTime];
        int lvlTime = (int)(LocalTime / LevelView.NORMAL_SPEED);
        waveLiveList.Add(baseHealth);
        Main.Instance.LogManager.ProcessLevelRestartLog(Model.data.id, Model.GetBuildTowerList(Main.Instance.player.Model.choosedTowerList),
            Model.GetBuildTowerStageList(Main.Instance.player.Model.choosedTowerList), waveLiveList.ToArray(), baseHealth, lvlTime);
    }

    /// <summary>
    /// Deactivates the dynamic layers and the default layer; the cell and camera layers are left as
    /// they are.
    /// </summary>
    public void Hide()
    {
        Layers.enemy.gameObject.SetActive(false);
        Layers.tower.gameObject.SetActive(false);
        Layers.soldier.gameObject.SetActive(false);
        Layers.hero.gameObject.SetActive(false);
        Layers.blow.gameObject.SetActive(false);
        Layers.fireTrace.gameObject.SetActive(false);
        Layers.path.gameObject.SetActive(false);
        Layers.defaults.gameObject.SetActive(false);
    }

    /// <summary>
    /// Bakes the map into one sprite. It renders the level camera into a map-sized render texture
    /// with the UI hidden, reads the pixels into a Texture2D and puts the result on the cell
    /// layer's view.
    /// </summary>
    private void CreateFieldTexture()
    {
        int width = ControlData.instance.mapSize.width;
        int height = ControlData.instance.mapSize.height;

        RenderTexture rt = new RenderTexture(width, height, 24);
        RenderTexture.active = rt;

        GameObject ui = GameObject.FindObjectOfType<UI.LevelGUIManager>().gameObject;
        ui.SetActive(false);

        var orthographicSize = Layers.camera.Camera.orthographicSize;
        // The render uses orthographic size 10, which is NORMAL_SPEED's value; the previous size
        // is restored afterwards.
        Layers.camera.Camera.orthographicSize = LevelView.NORMAL_SPEED;
        Layers.camera.Camera.targetTexture = rt;
        Layers.camera.Camera.Render();

        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        // ReadPixels copies from RenderTexture.active, which is why rt was made active above.
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();
        // 100 pixels per unit matches the factor used by FromModel, so one pixel equals one model
        // unit.
        Layers.cell.View.sprite = Sprite.Create(tex, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 100);
        // Half the sprite's size in world units. With the pivot at the center, this puts the
        // lower-left corner at the layer origin; e.g. a width of 1920 gives 9.6.
        Layers.cell.View.transform.localPosition = new Vector3(width / 200f, height / 200f);

        ui.SetActive(true);

        Layers.camera.Camera.orthographicSize = orthographicSize;
        RenderTexture.active = null;
        Layers.camera.Camera.targetTexture = null;
        Destroy(rt);
    }

    public void SaveLife()
    {
        // Adds an impulse of full base HP one second (NORMAL_SPEED units) before the time that
        // DeathTime(0) returns.
        float deathTime = this.Model.baseHealthHistory.DeathTime(0);
        this.Model.baseHealthHistory.AppendShortImpulse(deathTime - LevelView.NORMAL_SPEED, Model.data.baseMaxHp);
        // The loss moved the model's clock to the end; it goes back to the loss so play goes on,
        // and the level is no longer finished, so the last-chance panel can close.
        this.Model.UpdateModel(deathTime);
        IsLevelFinished = false;
    }

    /// <summary>
    /// Starts the next wave now. A stopped clock is set to normal speed and unpaused. The first
    /// call marks the level as started; later calls count toward the skip-wave achievement.
    /// </summary>
    public void SkipWave()
    {
        Controller.StartNextWave(LocalTime);

        if (Speed <= 0)
        {
            Speed = LevelView.NORMAL_SPEED;
            UnPauseGame();
        }

        if (IsLevelStarted)
        {
            AchieveByGroup(AchievementData.SKIP_WAVE_GROUP_ID);
        }
        else
        {
            IsLevelStarted = true;
        }

        if (OnLevelStart != null)
        {
            OnLevelStart();
            // Cleared after firing, so listeners are told about the start only once.
            OnLevelStart = null;
        }
    }

    /// <summary>
    /// Replaces any cross already shown; the camera layer stays disabled until HideCross is called.
    /// </summary>
    public void ShowCross(Vector3 worldPos)
    {
        HideCross();
        Layers.camera.enabled = false;

        Cross = Instantiate(Main.Instance.Prefabs.GetCommon("Cross"));
        Cross.transform.SetParent(Layers.defaults);
        Cross.transform.localPosition = worldPos;
        Cross.GetComponent<Animator>().SetTrigger("Animate");
    }

    public void HideCross()
    {
        Layers.camera.enabled = true;
        if (Cross != null) Destroy(Cross);
    }

    /// <summary>
    /// The marker is created once and reused. Sorting order -1 in the Units layer draws it behind
    /// renderers at order 0 in that layer. Parenting it to the unit makes it follow the unit.
    /// </summary>
    public void ShowHeroSelect(UnitView unit)
    {
        if (heroSelect == null)
        {
            heroSelect = Instantiate(Main.Instance.Prefabs.GetCommon("SelectUnit"));
            var sprite = heroSelect.GetComponent<MeshRenderer>();
            sprite.sortingLayerName = "Units";
            sprite.sortingOrder = -1;
        }

        heroSelect.transform.SetParent(unit.transform, false);
        heroSelect.transform.position = unit.transform.position;
        heroSelect.SetActive(true);
    }

    public void HideHeroSelect()
    {
        if (heroSelect == null) return;

        // Moved back to the default layer instead of being destroyed, so it outlives the unit and
        // can be shown again.
        heroSelect.transform.SetParent(Layers.defaults);
        heroSelect.SetActive(false);
    }

    /// <summary>
    /// Uses the same reuse scheme as the hero marker, but for cells.
    /// </summary>
    public void ShowCellSelect(CellView cell)
    {
        if (cellSelect == null)
        {
            cellSelect = Instantiate(Main.Instance.Prefabs.GetCommon("SelectCell"));
        }
        else
        {
            HideCellSelect();
        }

        cellSelect.transform.SetParent(cell.transform, false);
        cellSelect.transform.position = cell.transform.position;
        cellSelect.SetActive(true);
    }

    public void HideCellSelect()
    {
        if (cellSelect == null) return;

        cellSelect.transform.SetParent(Layers.defaults);
        cellSelect.SetActive(false);
    }

    /// <summary>
    /// Applies the selected buff at the area's last position and removes the area; it returns at
    /// once if no area is shown.
    /// </summary>
    public void HideBuffArea()
    {
        if (BuffArea == null) return;

        Layers.path.HidePath();

        Destroy(BuffArea);
        BuffArea = null;

        float ability_start_time = LocalTime;
        // Holy booze buffs start 6 units after LocalTime.
        if (BuffTypeData.HollyBooze.Any((buffId) => CurrentBuff.id == buffId))
            ability_start_time += 6f;

        // When the controller rejects the placement, a cross is shown and the buff stays selected,
        // with its handler still pending.
        if (!Controller.ApplyBuff(ability_start_time, CurrentBuff, ToModel(_buffAreaPos)))
        {
            ShowCross(_buffAreaPos);
            return;
        }

        if (BuffTypeData.RallyMonk.Any((buffId) => CurrentBuff.id == buffId))
        {
            SoundView.Instance.Summon(ability_start_time);
        }

        AchieveUseBuff(CurrentBuff.id);
        if (OnApplyBuff != null) OnApplyBuff();
        // The handler set in TryShowBuffArea runs once and is then cleared, so the buff is charged
        // only on a successful use.
        OnApplyBuff = null;
        CurrentBuff = null;

        // Re-enabled only on success; after a rejection, the camera layer stays disabled while the
        // cross is shown.
        Layers.camera.enabled = true;
    }

    /// <summary>
    /// Follows the pointer and records the position where HideBuffArea will apply the buff. Buffs
    /// that use a path also get a path preview from the model position.
    /// </summary>
    public void MoveBuffArea(Vector3 worldPos)
    {
        if (BuffArea == null) return;
        BuffArea.transform.localPosition = worldPos;
        _buffAreaPos = worldPos;

        if (CurrentBuff != null && CurrentBuff.usePath)
        {
            Layers.path.ShowPath(ToModel(worldPos));
        }
    }

    /// <summary>
    /// Returns false and clears any area when no buff is selected. Otherwise it hides the cross,
    /// disables the camera layer and creates the area at the cell, but only if no area exists yet.
    /// </summary>
    public bool TryShowBuffArea(CellView cellView, System.Action callback)
    {
        if (CurrentBuff == null)
        {
            HideBuffArea();
            return false;
        }

        HideCross();
        Layers.camera.enabled = false;

        if (cellView.levelView.BuffArea == null)
        {
            // The scale is the buff's diameter in cell widths: radius 150 with cell width 100
            // gives 3. The y axis is additionally multiplied by towerRadiusFlattenCoef.
            float radiusScale = 2.0f * CurrentBuff.ability.Radius / ControlData.instance.cellSize.width;

            BuffArea = Instantiate(Main.Instance.Prefabs.GetCommon("BuffArea"));
            BuffArea.transform.localScale = new Vector3(
                BuffArea.transform.localScale.x * radiusScale,
                BuffArea.transform.localScale.y * radiusScale * ControlData.instance.towerRadiusFlattenCoef,
                BuffArea.transform.localScale.z
            );

            BuffArea.transform.SetParent(Layers.defaults);
            BuffArea.transform.localPosition = cellView.transform.localPosition;
        }

        // Sets the handler each time this is called, replacing any earlier one, so it runs once when
        // the buff is applied.
        OnApplyBuff = () =>
        {
            Main.Instance.player.Decrease(CurrentBuff, 1);
            if (callback != null) callback();
        };

        return true;
    }

    public void PauseGame()
    {
        this.pause = 0;
    }

    public void UnPauseGame()
    {
        this.pause = 1;
    }

    /// <summary>
    /// There are 100 model units per world unit: model (250, 400) becomes (2.5, 4). ToModel does
    /// the inverse.
    /// </summary>
    public Vector3 FromModel(Vector3 modelPos)
    {
        Vector3 worldPos = modelPos / 100.0f;
        return worldPos;
    }

    public Vector3 ToModel(Vector3 worldPos)
    {
        Vector3 modelPos = worldPos * 100.0f;
        return modelPos;
    }

    public Vector3 FromCellModel(int x, int y)
    {
        Vector3 modelPos = Model.GetPos(x, y);
        return FromModel(modelPos);
    }

    /// <summary>
    /// Routes a click by priority: a pending soldier flag, then a pending hero flag, a selected
    /// buff, a hero on the cell, and finally the cell itself. Returns false once the level is
    /// finished, and when a flag cannot be placed.
    /// </summary>
    public bool FindOnCell(CellView cell, Vector3 worldPos)
    {
        if (this.IsLevelFinished) return false;

        if (Layers.tower.NeedSetFlagForSoldier)
        {
            // Moves the flag of the barrack stored in _barrackCell. A rejected position shows a
            // cross and leaves flag mode on.
            if (Controller.MoveTowerFlag(LocalTime, this._barrackCell.model, ToModel(worldPos)))
            {
                if (OnSoldierFlagSet != null) OnSoldierFlagSet();
                _barrackCell.ShowSoldierFlag(worldPos);
                Layers.tower.NeedSetFlagForSoldier = false;

                return true;
            }
            else
            {
                ShowCross(worldPos);
                return false;
            }
        }

        if (Layers.hero.NeedSetFlagForHero)
        {
            if (OnHeroSetFlag != null) OnHeroSetFlag();
            if (cell.ShowHeroFlag(worldPos))
            {
                HideHeroSelect();
                Layers.hero.NeedSetFlagForHero = false;

                return true;
            }

            return false;
        }

        if (CurrentBuff != null)
        {
            // The click only moves the buff target; HideBuffArea applies the buff later.
            _buffAreaPos = worldPos;

            if (OnCellClick != null) OnCellClick(cell);
            return true;
        }

        var foundHero = Layers.hero.FindOnCell(cell);
        if (foundHero != null)
        {
            Layers.hero.OnHeroViewClick(foundHero, cell);
            return true;
        }

        // Remembers a cell that has content at this time, for a soldier-flag placement that may
        // follow.
        if (cell.model[LocalTime] != null)
        {
            _barrackCell = cell;
        }

        if (OnCellClick != null) OnCellClick(cell);

        return true;
    }

    /// <summary>
    /// On a win, gives each chapter achievement the CompleteChapter value for its chapter and the
    /// achievement's level.
    /// </summary>
    void CheckAchieve()
    {
        PlayerController player = Main.Instance.player;
        foreach (int id in AchievementData.GetAchievementIDByGroup(AchievementData.COMPLETE_CHAPTER_1_GROUP_ID))
        {
            player.TrySetAchieve(id, Main.Instance.player.Model.CompleteChapter(ChapterData.FIRST_ID, AchievementData.itemDic[id].level));
        }
        foreach (int id in AchievementData.GetAchievementIDByGroup(AchievementData.COMPLETE_CHAPTER_2_GROUP_ID))
        {
            player.TrySetAchieve(id, Main.Instance.player.Model.CompleteChapter(ChapterData.SECOND_ID, AchievementData.itemDic[id].level));
        }
        foreach (int id in AchievementData.GetAchievementIDByGroup(AchievementData.COMPLETE_CHAPTER_3_GROUP_ID))
        {
            player.TrySetAchieve(id, Main.Instance.player.Model.CompleteChapter(ChapterData.THIRD_ID, AchievementData.itemDic[id].level));
        }
    }

    /// <summary>
    /// Counts a kill and a flying kill, and credits the killer's root tower type. The killer id is
    /// first looked up among soldiers, credited to their tower if they have one, and otherwise
    /// among towers.
    /// </summary>
    public void AchieveEnemyDeath(EnemyModel enemy)
    {
        AchieveByGroup(AchievementData.KILL_ENEMY_GROUP_ID);
        if (enemy.Data.IsFlying)
        {
            AchieveByGroup(AchievementData.KILL_FLYING_ENEMY_GROUP_ID);
        }
        if (!string.IsNullOrEmpty(enemy.KillerId))
        {
            SoldierModel soldier;
            if (Model.soldierDic.TryGetValue(enemy.KillerId, out soldier))
            {
                if (soldier.Tower != null)
                {
                    AchieveByGroup(TowerTypeData.GetAchieveGroupId(soldier.Tower.data.rootGenId));
                }
            }
            else
            {
                foreach (TowerModel tower in Model.towerList)
                {
                    if (tower.Id == enemy.KillerId)
                    {
                        AchieveByGroup(TowerTypeData.GetAchieveGroupId(tower.data.rootGenId));
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Increments every achievement in the group. Only the last id for which IncAchieve returns
    /// true is reported, once per call.
    /// </summary>
    public void AchieveByGroup(int groupId)
    {
        PlayerController player = Main.Instance.player;
        int res = -1;
        foreach (int id in AchievementData.GetAchievementIDByGroup(groupId))
        {
            if (player.IncAchieve(id, 1))
            {
                res = id;
            }
        }

        if (res >= 0)
        {
            OnCompleteAchievement(res);
        }
    }

    /// <summary>
    /// Works like AchieveByGroup, but uses TrySetAchieve to set the silver amount as the value.
    /// </summary>
    public void AchieveMoney(int silver)
    {
        PlayerController player = Main.Instance.player;
        int res = -1;
        foreach (int id in AchievementData.GetAchievementIDByGroup(AchievementData.COLLECT_SILVER_GROUP_ID))
        {
            if (player.TrySetAchieve(id, silver))
            {
                res = id;
            }
        }

        if (res >= 0)
        {
            OnCompleteAchievement(res);
        }
    }

    public void AchieveHeroLevel(int heroLevel)
    {
    }

    /// <summary>
    /// Records the buff type. Only if that record succeeds and every buff type has been used does
    /// it set the first level-1 achievement in group 7 that accepts it.
    /// </summary>
    public void AchieveUseBuff(int buffTypeId)
    {
        PlayerController player = Main.Instance.player;
        if (!player.SaveUsedBuffType(buffTypeId)) return;
        if (!BuffTypeData.CheckAllBuff(player.Model.usedBuffType)) return;

        int res = -1;
        foreach (int id in AchievementData.GetAchievementIDByGroup(7))
        {
            AchievementData ach = AchievementData.itemDic[id];
            if (ach.level == 1 && player.TrySetAchieve(id, 1))
            {
                res = id;
                break;
            }
        }

        if (res >= 0)
        {
            OnCompleteAchievement(res);
        }
    }
}
