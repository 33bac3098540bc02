/*
 * Fills an achievement notification with the entry's title, small icon and a background chosen by
 * level; an unknown id returns early and leaves the view unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AchieveGUINotification : MonoBehaviour
{
    [SerializeField] private Text title;
    [SerializeField] private Image icon;
    [SerializeField] private Image iconBg;
    [SerializeField] private List<Sprite> iconBgSpriteList = new List<Sprite>();

    public void Load(int achieveId)
    {
        AchievementData data;

        if (!AchievementData.itemDic.TryGetValue(achieveId, out data))
        {
            return;
        }

        title.text = data.title;
        icon.sprite = AchievementIconLoader.GetSprite(data.id, AchievementIconLoader.Type.small);
        // Level 1 maps to index 0, so level must be in the range 1 to the list's count.
        iconBg.sprite = iconBgSpriteList[data.level - 1];
    }
}
