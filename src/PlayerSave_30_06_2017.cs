/*
 * Serializable save record shaped like PlayerSave up to adsShowInfo. It lacks the tower slot,
 * quality, rate panel and fortune fields, along with the lists for level losses, stock levels,
 * hints, hero upgrades, chapter previews and unconsumable purchases. Its LocationComplete stores
 * three named completion flags and one ability flag per location instead of per-level arrays. Its
 * Stock keeps only id, start time, buy count and shown flag. Every list and nested object is
 * created at declaration.
 */
using System.Collections.Generic;

[System.Serializable]
public class PlayerSave_30_06_2017
{
    public int sdkVersion;
    public int day;
    public int currrentHeroId;
    public int sessionId;
    public string currentTutorialScenario;
    public int startLevelPanelAdsStampFinished;
    public int lastActionShowStamp;

    /// <summary>
    /// One record per location holding fixed named flags rather than arrays.
    /// </summary>
    public List<LocationComplete> levelComplete = new List<LocationComplete>();
    public Technology technology = new Technology();
    public List<Currency> currencies = new List<Currency>();
    public List<Fragment> fragments = new List<Fragment>();
    public List<Fragment> fragmentDrop = new List<Fragment>();
    /// <summary>
    /// Stock records here carry no level, price or paid fields.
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
    /// <summary>
    /// This AdsShowInfo carries no x2 total.
    /// </summary>
    public AdsShowInfo adsShowInfo = new AdsShowInfo();

    [System.Serializable]
    public class LastChanceAd
    {
        public int firstStamp;
        public int count;
    }

    [System.Serializable]
    public class Stock
    {
        public int id;
        public int startTimestamp;
        public int buyCount;
        public bool wasShown;
    }

    [System.Serializable]
    public class LocationComplete
    {
        public int id;
        public bool presetTowerComplete;
        public bool baseLevelComplete;
        public bool oneHitComplete;
        public bool useAbility;

        /// <summary>
        /// The only constructor, so every field must be supplied on creation.
        /// </summary>
        public LocationComplete(int id, bool presetTowerComplete, bool baseLevelComplete, bool oneHitComplete, bool useAbility)
        {
            this.id = id;
            this.presetTowerComplete = presetTowerComplete;
            this.baseLevelComplete = baseLevelComplete;
            this.oneHitComplete = oneHitComplete;
            this.useAbility = useAbility;
        }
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
    }


    [System.Serializable]
    public class LocationInfo
    {
        public List<LocationComplete> levelComplete = new List<LocationComplete>();
    }
}
