/*
 * Builds a tower icon sprite name from the tower's TowerTypeData entry, then loads it from the
 * shared sprite store, falling back to DLCManager. If both fail, it logs the name and returns a
 * new Sprite.
 */
using UnityEngine;

public static class TowerIconLoader
{
    public enum Type
    {
        big,
        preview,
        back
    }

    private const string preview = "Preview";
    private const string big = "Big";
    private const string back = "Back";

    public static Sprite GetSprite(int typeId, Type iconType)
    {
        var spriteName = GetCompleteSpriteName(typeId, iconType);
        // Only the DLC fallback appends ".png" to the name.
        var loadedSprite = Main.Instance.Sprites.GetTowerIconSprite(spriteName) ?? DLCManager.LoadSprite(spriteName + ".png");

        if (loadedSprite == null)
        {
            Debug.LogErrorFormat("there is no sprite with path {0}", GetCompleteSpriteName(typeId, iconType));
            return new Sprite();
        }
        return loadedSprite;
    }

    private static string GetCompleteSpriteName(int typeId, Type iconType)
    {
        // Preview and big names use rootGenId, while back uses rootTypeId; for example, a
        // rootGenId of 4 gives "Preview4" and "Big4".
        TowerTypeData data = TowerTypeData.itemDic[typeId];

        switch (iconType)
        {
            case Type.preview:
                return preview + data.rootGenId;
            case Type.big:
                return big + data.rootGenId;
            case Type.back:
                return back + data.rootTypeId;
        }

        // Only an enum value outside the three defined ones reaches this line.
        return string.Empty;
    }
}
