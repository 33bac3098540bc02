/*
 * Loads mobile notification entries into itemDic by id, taking the title, messages and drop from
 * the first text entry. The id constants name notifications that callers look up.
 */
using System.Collections.Generic;

public class NotificationData
{
    public const int UpgradeTowerId = 1;
    public const int DailyBonusId = 2;
    public const int UpdateAvalaibleId = 3;
    public const int AfkSecondDayId = 6;
    public const int UpgradeAbilityId = 8;
    public const int AfkWeekId = 7;
    public const int Fortune = 24;

    public readonly int id;
    public readonly string title;
    public readonly string message;
    public readonly string shortMessage;
    public readonly ResourceData drop;

    private NotificationData(GameServer.NotificationLibItem libItem)
    {
        id = libItem.id;

        // With an empty text array the entry is still stored, but its strings and drop stay null.
        if (libItem.text.Length > 0) {
            title = libItem.text[0].title;
            message = libItem.text[0].message;
            shortMessage = libItem.text[0].shortMessage;
            // The drop is tagged with the notification id so load errors point to this entry.
            drop = new ResourceData(libItem.drop, string.Format("NotificationData {0}", id));
        }
    }

    public static readonly Dictionary<int, NotificationData> itemDic = new Dictionary<int, NotificationData>();

    public static void Load(GameServer.JSONContainer lib)
    {
        itemDic.Clear();
        foreach (GameServer.NotificationLibItem item in lib.response.notificationMobile) {
            itemDic.Add(item.id, new NotificationData(item));
        }
    }
}
