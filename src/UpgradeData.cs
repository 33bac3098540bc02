/*
 * View model for one upgrade entry, built from a tower type, a buff type, or a hero plus one of
 * its modificators. The tower and buff constructors copy id, title, grade, price, time and combat
 * stats, and load the preview and big sprites. If the entry's ability spawns soldiers, Range and
 * Damage are taken from the spawned soldier instead. The hero constructor fills only the title,
 * the big sprite and the two source references. Each status member asks the tower first, then the
 * buff, and falls back to false or 0 for hero entries.
 */
using UnityEngine;

public class UpgradeData {

    #region Data
    public TowerTypeData towerData;
    public BuffTypeData buffData;
    public ModificatorTypeData modificatorData;
    public HeroTypeData heroData;
    public int id;
    public string title;
    public int prevId;
    public int grade;
    public ResourceData technologyPrice;
    public int technologyTime;

    public int nextGradeId;

    public float BulletSpeed;
    public float Range;
    public float Damage;
    public float Slowdown;

    public Sprite previewSprite;
    public Sprite bigSprite;
    public Sprite emptySprite;

    /// <summary>
    /// leftedTimestamp is positive only for an upgrade in progress, and upgradeHardCount is
    /// computed only then; otherwise both stay 0.
    /// </summary>
    public int leftedTimestamp = 0;
    public int upgradeHardCount = 0;

    #endregion

    public UpgradeData(TowerTypeData data, int leftedTimestamp = 0) {
        towerData = data;
        id = data.Id;
        title = data.Title;
        prevId = data.prevId;
        grade = data.Generation;
        technologyPrice = data.technologyPrice;
        technologyTime = data.technologyTime;

        // speciaPrice
        this.leftedTimestamp = leftedTimestamp;
        if (leftedTimestamp > 0) {
           upgradeHardCount = data.GetCompleteUpgradeHardCount(leftedTimestamp);
        }

        // Cooldown is stored in tenths, so a first-ability cooldown of 12 becomes 1.2.
        BulletSpeed = data.abilityList[0].Cooldown / 10.0f;
        Range = data.Range;
        Damage = data.abilityList[0].Damage;
        Slowdown = data.Slowdown;
        // 0 marks a tower with no further grade.
        nextGradeId = data.IsMaxUpgrade ? 0 : data.NextLevel.Id;
        previewSprite = TowerIconLoader.GetSprite(id, TowerIconLoader.Type.preview);
        bigSprite = TowerIconLoader.GetSprite(id, TowerIconLoader.Type.big);

        // Spawning towers show their soldiers' range and total damage; a soldier with damage 8 and
        // a spawn count of 3 gives 24. If the soldier id is not in SoldierTypeDic, the tower's own
        // values are kept.
        if (data.abilityList[0].CanSpawn) {
            int soldierId = data.abilityList[0].SpawnId;
            SoldierTypeData soldierData;
            if (SoldierTypeData.SoldierTypeDic.TryGetValue(soldierId, out soldierData)) {
                Range = soldierData.abilityList[0].Range;
                Damage = soldierData.abilityList[0].Damage * data.abilityList[0].SpawnCount;
            }
        }
    }

    public UpgradeData(BuffTypeData data) {
        buffData = data;
        id = data.id;
        title = data.title;
        prevId = data.prevId;
        grade = data.grade;
        technologyPrice = data.technologyPrice;
        technologyTime = data.technologyTime;

        BulletSpeed = data.BulletSpeed;
        Range = data.Range;
        Damage = data.Damage;
        // Only the first listed next grade is recorded; a buff with none gets 0.
        nextGradeId = data.nextGradeList.Count > 0 ? data.nextGradeList[0].id : 0;
        previewSprite = BuffIconLoader.GetSprite(id, BuffIconLoader.Type.preview);
        bigSprite = BuffIconLoader.GetSprite(id, BuffIconLoader.Type.big);

        if (data.ability.CanSpawn) {
            int soldierId = data.ability.SpawnId;
            SoldierTypeData soldierData;
            if (SoldierTypeData.SoldierTypeDic.TryGetValue(soldierId, out soldierData)) {
                Range = soldierData.abilityList[0].Range;
                Damage = soldierData.abilityList[0].Damage * data.ability.SpawnCount;
            }
        }
    }

    /// <summary>
    /// Hero-ability entries leave id, price, time and stats at their defaults, which is why
    /// UpgradeAlert checks for heroData and modificatorData before it reads technologyPrice.
    /// </summary>
    public UpgradeData(HeroTypeData hero, ModificatorTypeData modificator) {
        modificatorData = modificator;
        title = modificatorData.title;
        bigSprite = SpecialIconLoader.GetSprite(modificatorData.id);

        heroData = hero;
    }

    /// <summary>
    /// Hero entries have neither a tower nor a buff, so they always report false here and 0 from
    /// the two members below.
    /// </summary>
    public bool IsUpgradeComplete {
        get {
            if (towerData != null)
                return towerData.IsUpgradeComplete;
            if (buffData != null)
                return buffData.IsUpgradeComplete;
            return false;
        }
    }

    public int LeftedTimeUpgradeComplete {
        get {
            if (towerData != null)
                return towerData.LeftedTimeUpgradeComplete;
            if (buffData != null)
                return buffData.LeftedTimeUpgradeComplete;
            return 0;
        }
    }

    public int GetCompleteUpgradeHardCount(int leftedTimeStamp) {
        if (towerData != null)
            return towerData.GetCompleteUpgradeHardCount(leftedTimeStamp);
        if (buffData != null)
            return buffData.GetCompleteUpgradeHardCount(leftedTimeStamp);
        return 0;
    }
}
