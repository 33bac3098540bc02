/*
 * Loads the icon for a modifier id using the icon name stored in ModificatorTypeData, and returns
 * a new Sprite when no sprite is found.
 */
using UnityEngine;

public class SpecialIconLoader
{
    public static Sprite GetSprite(int typeId)
    {
        string spriteName = ModificatorTypeData.ModificatorTypeDic[typeId].iconName;

        // A null or empty icon name returns a new Sprite straight away, without a lookup and
        // without logging.
        if (string.IsNullOrEmpty(spriteName)) {
            return new Sprite();
        }

        Sprite resultSprite = Main.Instance.Sprites.GetSpecialIconSprite(spriteName);
        if (resultSprite == null)
        {
            Debug.LogErrorFormat("there is no sprite with path {0}, modificator {1}", spriteName,typeId);
            return new Sprite();
        }
        return resultSprite;
    }

}
