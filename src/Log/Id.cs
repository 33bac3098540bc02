namespace Log
{
    /// <summary>
    /// Local notification ids. The first of each pair is also the NotificationData id that gives
    /// the texts.
    /// </summary>
    public enum Id
    {
        UpgradeTowerNotification = NotificationData.UpgradeTowerId,
        DailyBonus1Notification = NotificationData.DailyBonusId,
        DailyBonus2Notification = 4,
        SecondDayNotification = NotificationData.AfkSecondDayId,
        SecondDayNotification1 = NotificationData.AfkSecondDayId,
        SecondDayNotification2 = 5,
        WeekNotification = NotificationData.AfkWeekId,
        UpgradeAbilityNotification = NotificationData.UpgradeAbilityId,
        FortuneNotification = NotificationData.Fortune
    }
}
