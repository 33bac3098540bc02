/*
 * Loads chest icons from Resources by type id.
 */
using UnityEngine;
public static class ChestIconLoader
{
    public static Sprite GetSprite(int typeId)
    {
        var ret = Resources.Load<Sprite>(GetCompleteSpriteName(typeId));
        if (ret == null)
        {
            Debug.LogErrorFormat("there is no sprite with path {0}", GetCompleteSpriteName(typeId));
            // Missing sprites are logged and replaced by an empty Sprite, so callers never get
            // null.
            return new Sprite();
        }
        return ret;
    }

    const string path = "Sprites/GUI/ChestIcon/dally_bonus_";
    static string GetCompleteSpriteName(int typeId)
    {
        // Appends the id, so type 3 loads path plus "3".
        return path + typeId;
    }
}
