/*
 * Maps an achievement id and icon variant to a sprite name, then asks the shared sprite store for
 * it. GetSpriteName reads the achievement's level from AchievementData and builds the name.
 * GetSprite does the lookup. If the lookup finds nothing, it logs the name and returns a new
 * Sprite instead of null.
 */
using UnityEngine;

public static class AchievementIconLoader
{
    public enum Type
    {
        small,
        grey
    }

    public static Sprite GetSprite(int typeId, Type iconType)
    {
        Sprite resultSprite = Main.Instance.Sprites.GetAchievementIconSprite(GetSpriteName(typeId, iconType));
        if (resultSprite == null)
        {
            Debug.LogErrorFormat("there is no sprite with path {0}", GetSpriteName(typeId, iconType));
            return new Sprite();
        }
        return resultSprite;
    }

    private static string GetSpriteName(int typeId, Type iconType)
    {
        AchievementData data = AchievementData.itemDic[typeId];
        string levelName;

        // Grey icons drop the level letter, so every level of one achievement shares a single grey
        // sprite.
        if (iconType == Type.grey)
        {
            levelName = string.Empty;
        }
        else
        {
            switch (data.level)
            {
                case 1:
                    levelName = "a";
                    break;
                case 2:
                    levelName = "b";
                    break;
                case 3:
                    levelName = "c";
                    break;
                default:
                    levelName = string.Empty;
                    break;
            }
        }

        // Each group of three ids shares a number. For example, ids 7, 8 and 9 all give (6..8)/3+1
        // = 3, shown as "03". So id 8 at level 2 with the small type becomes
        // "achieve_03b_158x158".
        int type = (typeId - 1) / 3 + 1;
        return string.Format("achieve_{0}{1}_158x158", type < 10 ? "0" + type : type.ToString(), levelName);
    }
}
