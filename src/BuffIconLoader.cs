/*
 * Builds a buff icon sprite name from a buff id and a variant, and loads it from the shared sprite
 * store. For most variants, GetMainPartSpriteName picks a prefix by id and GetCompleteSpriteName
 * appends the variant suffix. Preview names skip the prefix entirely. A failed lookup is logged,
 * and a new Sprite is returned in place of null.
 */
using UnityEngine;
using System.Linq;

public class BuffIconLoader
{
    public enum Type
    {
        big,
        empty,
        small,
        preview
    }

    private const string big = "01";
    private const string empty = "01_emp";
    private const string small = "02";
    private const string preview = "Preview";

    public static Sprite GetSprite(int typeId, Type iconType)
    {
        Sprite resultSprite = Main.Instance.Sprites.GetBuffIconSprite(GetCompleteSpriteName(typeId, iconType));
        if (resultSprite == null)
        {
            Debug.LogErrorFormat("there is no sprite with path {0}", GetCompleteSpriteName(typeId, iconType));
            return new Sprite();
        }
        return resultSprite;
    }

    private static string GetCompleteSpriteName(int typeId, Type iconType)
    {
        // Preview names ignore the prefix table; for example, id 5 gives "Preview5".
        if (iconType == Type.preview) {
            return preview + typeId;
        }

        string resultStr = GetMainPartSpriteName(typeId);

        // For example, id 10 with the empty type becomes "buff_jesus_01_emp".
        switch (iconType)
        {
            case Type.big:
                resultStr += big;
                break;
            case Type.empty:
                resultStr += empty;
                break;
            case Type.small:
                resultStr += small;
                break;
        }

        return resultStr;
    }

    private static string GetMainPartSpriteName(int id)
    {
        if (id == 10)
        {
            return "buff_jesus_";
        }

        if (id == 14)
        {
            return "buff_papa_";
        }

        if (id == 11)
        {
            return "buff_indulgence_";
        }

        if (id == 12)
        {
            return "buff_donation_";
        }

        // RallyMonk and HollyBooze are id collections searched with Any. The single ids 10, 11, 12
        // and 14 are tested first, so they win if they also appear in a collection.
        if (BuffTypeData.RallyMonk.Any(buffId => id == buffId))
        {
            return "abillity_monks_";
        }

        if (BuffTypeData.HollyBooze.Any(buffId => id == buffId))
        {
            return "abillity_booze_";
        }

        if (id == 13)
        {
            return "unit_abillity_stun_";
        }

        // An unmatched id leaves only the suffix, such as "01", as the whole name.
        return string.Empty;
    }
}
