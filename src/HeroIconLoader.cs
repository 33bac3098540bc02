/*
 * Chooses a hero icon sprite name from a hero id and a variant, then loads it through DLCManager
 * only; the shared sprite store is not used here. One case bypasses the table: the big icon for
 * hero 9 is taken from CharacterIconLoader using character id 19. The empty variant is the same
 * sprite for every hero. A failed load is logged and replaced by a new Sprite.
 */
using UnityEngine;

public static class HeroIconLoader
{
    private const string path = "Sprites/GUI/HeroIcon/";

    private const string emptySpriteName = "heroe_00";
    private const string big = "";
    private const string small = "_ico";


    public enum Type
    {
        big,
        empty,
        small
    }

    public static Sprite GetSprite(int typeId, Type iconType)
    {
        // Because of this check, the "pimpy_01" case below is reached only for the small and empty
        // types, and empty returns earlier anyway.
        if (iconType == Type.big && typeId == 9) {
            return CharacterIconLoader.GetSprite(19);
        }

        var spriteName= GetSpriteName(typeId, iconType);
        var sprite= DLCManager.LoadSprite(spriteName);

        if (sprite == null)
        {
            Debug.LogErrorFormat("there is no sprite with path {0}", GetSpriteName(typeId, iconType));
            return new Sprite();
        }
        return sprite;
    }

    private static string GetSpriteName(int typeId, Type iconType)
    {
        string complexPath = string.Empty;

        // The empty type ignores the id and always yields "heroe_00".
        if (iconType == Type.empty)
        {
            complexPath += emptySpriteName;
            return complexPath;
        }

        // Hero ids do not match the numbers in the names; for example, id 7 maps to "heroe_09" and
        // id 11 to "heroe_06".
        switch (typeId)
        {
            case 2:
                complexPath += "heroe_01";
                break;
            case 3:
                complexPath += "heroe_02";
                break;
            case 4:
                complexPath += "heroe_03";
                break;
            case 5:
                complexPath += "heroe_04";
                break;
            case 7:
                complexPath += "heroe_09";
                break;
            case 9:
                complexPath += "pimpy_01";
                break;
            case 8:
                complexPath += "heroe_07";
                break;
            case 11:
                complexPath += "heroe_06";
                break;
            // An unknown id is logged but still resolves to "heroe_01", the same sprite as hero 2.
            default:
                Debug.LogErrorFormat("There is no icon for hero id {0} ", typeId);
                complexPath += "heroe_01";
                break;
        }

        // The big type adds nothing and small adds "_ico"; for example, id 3 small gives
        // "heroe_02_ico".
        switch (iconType)
        {
            case Type.big:
                complexPath += string.Empty;
                break;
            case Type.small:
                complexPath += small;
                break;
        }
        
        return complexPath;
    }
}
