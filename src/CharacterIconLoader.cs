/*
 * Turns a character id into a sprite name through a fixed table, then loads that name. The shared
 * sprite store is tried first, and DLCManager is used when the store returns null. Many ids share
 * one name, so several characters reuse the same portrait. An id with no entry yields an empty
 * name; the failed load is then logged with both name and id, and a new Sprite is returned instead
 * of null.
 */
using System;
using UnityEngine;

public class CharacterIconLoader
{

    public static Sprite GetSprite(int typeId)
    {
        var spriteName = GetSpriteName(typeId);
        // The same name, with no extension, is used for both the store and the DLC lookup.
        var resultSprite = Main.Instance.Sprites.GetCharacterIconSprite(spriteName) ?? DLCManager.LoadSprite(spriteName);

        if (resultSprite == null)
        {
            Debug.LogErrorFormat("there is no sprite with path {0} id {1}", spriteName, typeId);
            return new Sprite();
        }
        return resultSprite;
    }

    private static string GetSpriteName(int typeId)
    {
        var spriteName = string.Empty;

        // Ids 1, 12, 14 and 15 all map to "Bishop", and ids 5, 13 and 25 all map to "Monks".
        switch (typeId)
        {
            case 1:
                spriteName = "Bishop";
                break;
            // Ids 37 to 40 reuse the portrait of id 2.
            case 2:
            case 37:
            case 38:
            case 39:
            case 40:
                spriteName = "Ebrosus";
                break;
            // Ids 31 to 36 reuse the portrait of id 3.
            case 3:
            case 31:
            case 32:
            case 33:
            case 34:
            case 35:
            case 36:
                spriteName = "Johann";
                break;
            // Ids 41 to 44 reuse the portrait of id 4.
            case 4:
            case 41:
            case 42:
            case 43:
            case 44:
                spriteName = "Jill";
                break;
            case 5:
                spriteName = "Monks";
                break;
            case 6:
                spriteName = "Metalliuga";
                break;
            case 7:
                spriteName = "Chaplain";
                break;
            case 8:
                spriteName = "Giant";
                break;
            case 9:
                spriteName = "Archocold";
                break;
            case 10:
                spriteName = "warriors";
                break;
            case 11:
                spriteName = "villagers";
                break;
            case 12:
                spriteName = "Bishop";
                break;
            case 13:
                spriteName = "Monks";
                break;
            case 14:
                spriteName = "Bishop";
                break;
            case 15:
                spriteName = "Bishop";
                break;
            case 16:
                spriteName = "Elerim";
                break;
            case 17:
                spriteName = "ErichBaptizer";
                break;
            case 18:
                spriteName = "Imp";
                break;
            // HeroIconLoader asks for id 19 when it needs the big icon of hero 9.
            case 19:
                spriteName = "Action";
                break;
            case 20:
                spriteName = "SistersShadowOrder";
                break;
            case 21:
                spriteName = "DamnedSorcerer";
                break;
            case 22:
                spriteName = "Chest";
                break;
            case 23:
                spriteName ="dialog_char_17";
                break;
            case 24:
                spriteName = "Lokir";
                break;
            case 25:
                spriteName = "Monks";
                break;
            // Ids 45 to 48 share this name with id 26, and ids 49 to 51 below share theirs with id
            // 27.
            case 26:
            case 45:
            case 46:
            case 47:
            case 48:
                spriteName = "dialog_char_20";
                break;
            case 27:
            case 49:
            case 50:
            case 51:
                spriteName = "dialog_char_19";
                break;
            // Ids 28 to 30 map to numbered names rather than to character words.
            case 28:
                spriteName = "dialog_char_02_03";
                break;
            case 29:
                spriteName = "dialog_char_02_04";
                break;
            case 30:
                spriteName = "dialog_char_02_05";
                break;
            // Id 52 follows after a gap, because ids 31 to 51 are all handled above as aliases.
            case 52:
                spriteName = "miners";
                break;
            // Unknown ids keep the empty name. The load still runs and fails, and GetSprite logs
            // the id.
            default:
                break;
        }
        return spriteName;
    }
}
