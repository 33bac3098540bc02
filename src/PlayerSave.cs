/*
 * Serializable container for all persisted player state: scalar counters and timestamps, plus
 * lists of small nested records, each keyed by an id. Every list and nested object is created at
 * declaration, so a new save starts with empty, non-null collections. BankActionSave rebuilds
 * stockStartStamp and levelLose wholesale on each change. LocationProgress reads LocationComplete
 * records, tolerating null or short flag arrays.
 */
using System.Collections.Generic;

[System.Serializable]
public class PlayerSave
{
    public int sdkVersion;
    public int day;
    public int currrentHeroId;
    public int sessionId;
    public string currentTutorialScenario;
    public int startLevelPanelAdsStampFinished;
    public int lastActionShowStamp;
    public int towerSlotUnlockCount;
    public int currentQuality;
    /// <summary>
    /// Explicitly false on a fresh save.
    /// </summary>
    public bool showRatePanelAfterThirdLevel = false;
    public int fortuneLastSpinStamp;

    /// <summary>
    /// One record per location, whose arrays follow the order of the location's level list.
    /// </summary>
    public List<LocationComplete> levelComplete = new List<LocationComplete>();
    public Technology technology = new Technology();
    public List<Currency> currencies = new List<Currency>();
    public List<Fragment> fragments = new List<Fragment>();
    public List<Fragment> fragmentDrop = new List<Fragment>();
    /// <summary>
    /// Holds full Stock records, one per started or bought offer, rewritten by
    /// BankActionSave.SaveStock.
    /// </summary>
    public List<Stock> stockStartStamp = new List<Stock>();
    public List<int> boughtHeroes = new List<int>();
    public DailyBonus dailyBonus = new DailyBonus();
    public List<Achievement> achievement = new List<Achievement>();
    public List<int> readAboutEnemyList = new List<int>();
    public List<int> readAboutTowerList = new List<int>();
    public List<int> readAboutHintList = new List<int>();
    public LastChanceAd lastChanceAd = new LastChanceAd();
    public List<int> usedBuffType = new List<int>();
    public List<int> levelIconPreDialogShown = new List<int>();
    public List<int> levelIconPostDialogShown = new List<int>();
    public List<string> levelWaveDialogShown = new List<string>();
    public List<int> enemyListAvailable = new List<int>();
    public List<int> levelAchievedAppsflyerLogSended = new List<int>();
    public List<string> googleAchievmentsUnlocked = new List<string>();
    public List<int> choosedTowerList = new List<int>();
    public AdsShowInfo adsShowInfo = new AdsShowInfo();
    /// <summary>
    /// Loss count per level id, rewritten by BankActionSave.SaveLose and read back by Load.
    /// </summary>
    public List<LocationLose> levelLose = new List<LocationLose>();
    public List<StockBankLevel> stockBankLevel = new List<StockBankLevel>();
    public List<HintInfo> hintShown = new List<HintInfo>();
    public List<HeroUpgrade> heroUpgrade = new List<HeroUpgrade>();
    public List<int> chapterPreviewShownList = new List<int>();
    public List<string> boughtUnconsumableList = new List<string>();

    [System.Serializable]
    public class LastChanceAd
    {
        public int firstStamp;
        public int count;
    }

    /// <summary>
    /// A chest in a slot: its chest id and when its unlocking started.
    /// </summary>
    [System.Serializable]
    public class ChestInProgress
    {
        public int id;
        public int stamp;
    }

    [System.Serializable]
    public class LocationLose
    {
        public int id;
        public int count;
    }

    [System.Serializable]
    public class Stock
    {
        public int id;
        public int startTimestamp;
        public int buyCount;
        public bool wasShown;
        public int levelId;
        public int levelPrice;
        public bool wasPaid;
    }

    [System.Serializable]
    public class StockBankLevel
    {
        public int id;
        public int level;
    }

    [System.Serializable]
    public class LocationComplete
    {
        public int id;
        public bool[] levelComplete;
        public bool[] useAbility;
    }

    [System.Serializable]
    public class DailyBonus
    {
        public int day;
        public int lastStamp;
        public int firstStamp;
        public int coef;
    }

    [System.Serializable]
    public class Technology
    {
        [System.Serializable]
        public class Upgradable
        {
            public int id;
            public int[] gradeIds = new int[0];
            public int timestamp;
            public int adsCut;
        }

        [System.Serializable]
        public class Buff
        {
            public int id;
            public int count;
        }

        public List<Upgradable> towers = new List<Upgradable>();
        public List<Upgradable> ability = new List<Upgradable>();
        public List<Buff> buffs = new List<Buff>();
    }

    [System.Serializable]
    public class Currency
    {
        public int id;
        public int count;

        public Currency(int id, int count)
        {
            this.id = id;
            this.count = count;
        }
    }

    [System.Serializable]
    public class Fragment
    {
        public int id;
        public int count;

        public Fragment(int id, int count)
        {
            this.id = id;
            this.count = count;
        }
    }

    [System.Serializable]
    public class Buff
    {
        public int id;
        public int count;

        public Buff(int id, int count)
        {
            this.id = id;
            this.count = count;
        }
    }

    [System.Serializable]
    public class Achievement
    {
        public int id;
        public int current;
        public bool dropIsGot;
    }

    [System.Serializable]
    public class AdsShowInfo
    {
        public int startStamp;
        public int showCount;
        public int totalX2ShowCount;
    }

    [System.Serializable]
    public class LocationInfo
    {
        public List<LocationComplete> levelComplete = new List<LocationComplete>();
    }

    [System.Serializable]
    public class HintInfo
    {
        public int levelId;
        public List<int> hintList = new List<int>();
    }

    [System.Serializable]
    public class HeroUpgrade
    {
        public int id;
        public int exp;
        public int point;

        public List<int> modificators = new List<int>();
    }
}
