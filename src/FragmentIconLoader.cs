/*
 * Looks up the icon for a fragment id by comparing it against FragmentTypeData constants and
 * returning a fixed sprite name. It then loads that name from the shared sprite store. If the
 * lookup fails, the name is logged and a new Sprite is returned instead of null.
 */
using UnityEngine;

public static class FragmentIconLoader
{
    public static Sprite GetSprite(int typeId)
    {
        Sprite resultSprite = Main.Instance.Sprites.GetFragmentIconSprite(GetSpriteName(typeId));
        if (resultSprite == null)
        {
            Debug.LogErrorFormat("there is no sprite with path {0}", GetSpriteName(typeId));
            return new Sprite();
        }
        return resultSprite;
    }

    private static string GetSpriteName(int id)
    {
        // The checks run in order, and the first constant equal to the id decides the name.
        if (id == FragmentTypeData.SALT_CATAPULT)
        {
            return "salt_catapult_ico_02";
        }

        if (id == FragmentTypeData.HOLY_POST_FIRST)
        {
            return "holy_garrison_ico_02";
        }

        // Both garrison ids use the same base name and differ only in the number, "_02" versus
        // "_04".
        if (id == FragmentTypeData.HOLY_POST_SECOND)
        {
            return "holy_garrison_ico_04";
        }

        if (id == FragmentTypeData.ORGAN)
        {
            return "celestial_organ_ico_02";
        }

        if (id == FragmentTypeData.BELL)
        {
            return "bell_tower_ico_02";
        }

        if (id == FragmentTypeData.BALLISTA)
        {
            return "ballista_of_light_ico_02";
        }

        if (id == FragmentTypeData.LANTERN)
        {
            return "holy_lantern_ico_02";
        }

        if (id == FragmentTypeData.BURP)
        {
            return "blessed_burp_ico_02";
        }

        if (id == FragmentTypeData.HOLY_BOOM)
        {
            return "holy_boom_ico_02";
        }

        // RallyMonk and HollyBooze are compared here with ==, as single ids.
        if (id == FragmentTypeData.RallyMonk)
        {
            return "abillity_monks_01_ico_02";
        }

        if (id == FragmentTypeData.HollyBooze)
        {
            return "abillity_booze_01_ico_02";
        }

        // An unmatched id gives an empty name. The store lookup then runs with it, and a failure
        // is logged.
        return string.Empty;
    }
}
