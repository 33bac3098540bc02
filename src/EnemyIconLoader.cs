/*
 * Builds an enemy icon sprite name from an enemy id and a variant, then loads it. The shared
 * sprite store is tried first, and DLCManager is the fallback. GetSpriteName joins two parts: a
 * per-enemy prefix chosen from a sparse id table, followed by one of three fixed suffixes for the
 * big, empty or preview variant. An id with no table entry logs an error and leaves only the
 * suffix. If neither source finds the sprite, the name is rebuilt for the error message, and a new
 * Sprite is returned instead of null.
 */
using UnityEngine;

public static class EnemyIconLoader
{
    public enum Type
    {
        big,
        empty,
        preview
    }

    private const string big = "01";
    private const string empty = "01_emp";
    private const string preview = "01_prv";

    public static Sprite GetSprite(int typeId, Type iconType)
    {
        var spriteName = GetSpriteName(typeId, iconType);
        var resultSprite = Main.Instance.Sprites.GetEnemyIconSprite(spriteName) ?? DLCManager.LoadSprite(spriteName);

        if (resultSprite == null)
        {
            // Rebuilding the name here runs GetSpriteName a second time. For an unknown id, the
            // "no icon" error is therefore logged twice before this one.
            Debug.LogErrorFormat("there is no sprite with path {0}", GetSpriteName(typeId, iconType));
            return new Sprite();
        }
        return resultSprite;
    }

    private static string GetSpriteName(int typeId, Type iconType)
    {
        // For example, id 11 gives "hellhound_01" for big, "hellhound_01_emp" for empty and
        // "hellhound_01_prv" for preview.
        string resultStr = string.Empty;

        switch (typeId)
        {
            case 1:
                resultStr += "imp_";
                break;
            case 2:
                resultStr += "hell_dude_";
                break;
            case 3:
                resultStr += "succubus_";
                break;
            case 4:
                resultStr += "sinful_fatass_";
                break;
            case 5:
                resultStr += "lil_fatty_";
                break;
            case 6:
                resultStr += "demon_frog_";
                break;
            case 7:
                resultStr += "demon_sorcerer_";
                break;
            case 8:
                resultStr += "flying_imp_";
                break;
            case 9:
                resultStr += "winged_fatass_";
                break;
            case 10:
                resultStr += "fallen_brute_";
                break;
            case 11:
                resultStr += "hellhound_";
                break;
            case 12:
                resultStr += "evil_flyer_";
                break;
            case 13:
                resultStr += "unholy_metalhead_";
                break;
            case 14:
                resultStr += "wicked_pony_";
                break;
            case 15:
                resultStr += "vicious_champion_";
                break;
            // Enemy ids are sparse: 1 to 15, 31 to 35, 99 to 111 except 112, and 113 to 114. Any
            // other id takes the default branch.
            case 31:
                resultStr += "hell_baloon_";
                break;
            case 32:
                resultStr += "beard_devil_";
                break;
            case 33:
                resultStr += "hell_goatknight_";
                break;
            case 34:
                resultStr += "undead_";
                break;
            case 35:
                resultStr += "archysorcerer_";
                break;
            case 104:
                resultStr += "zombie_hellhound_";
                break;
            case 105:
                resultStr += "hell_knight_";
                break;
            case 106:
                resultStr += "hell_dirtydemon_";
                break;
            case 107:
                resultStr += "hell_stonedemon_";
                break;
            case 110:
                resultStr += "hell_horseman_";
                break;
            // The order of cases does not affect matching, so ids 99 to 103 can be listed after
            // 110.
            case 99:
                resultStr += "zombie_hardman_";
                break;
            case 100:
                resultStr += "zombie_cook_";
                break;
            case 101:
                resultStr += "zombie_slinger_";
                break;
            case 102:
                resultStr += "zombie_pyromonk_";
                break;
            case 103:
                resultStr += "zombie_porseman_";
                break;
            // This prefix already ends in a number, so the suffix is appended straight after it;
            // the big variant gives "demon_sorcerer_0301".
            case 108:
                resultStr += "demon_sorcerer_03";
                break;
            case 109:
                resultStr += "ghost_";
                break;
            // Same as id 108: the big variant gives "demon_sorcerer_0201".
            case 111:
                resultStr += "demon_sorcerer_02";
                break;
            case 113:
                resultStr += "forest_god_minion_";
                break;
            case 114:
                resultStr += "forest_god_";
                break;
            // The prefix stays empty, so an unknown id with the big type produces just "01".
            default:
                Debug.LogErrorFormat("There is no icon for enemy id {0} ", typeId);
                break;
        }

        // Each of the three enum values appends exactly one suffix. A value outside them leaves
        // the name as the bare prefix.
        switch (iconType)
        {
            case Type.big:
                resultStr += big;
                break;
            case Type.empty:
                resultStr += empty;
                break;
            case Type.preview:
                resultStr += preview;
                break;
        }

        return resultStr;
    }
}
