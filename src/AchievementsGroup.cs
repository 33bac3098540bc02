/// <summary>
/// Achievement groups that the unit views count into.
/// </summary>
public enum AchievementsGroup
{
    HealingHeroes = AchievementData.TREAT_SOLDIER_GROUP_ID,
    SummonOwners = AchievementData.CALL_SOLDIER_GROUP_ID
}
