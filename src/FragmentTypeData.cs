/*
 * Holds the fragment type catalogue and its groups. Load fills FragmentTypeDic from the fragment
 * list, then builds GroupDic from the fragment groups, keeping only ids already in
 * FragmentTypeDic. The drop and price item classes resolve ids against FragmentTypeDic. GetSprite
 * and GetTowerId map a fixed set of fragment ids, named by the static fields, to icons and tower
 * ids.
 */
using System.Collections.Generic;

public class FragmentTypeData
{
	public readonly int id;
    public readonly string title;

    /// <summary>
    /// These ids get special handling in GetSprite and GetTowerId; they take effect only when the
    /// same ids exist in the server fragment list.
    /// </summary>
    public static readonly int HOLY_POST_FIRST = 4;
    public static readonly int HOLY_POST_SECOND = 50;
    public static readonly int SALT_CATAPULT = 1;
    public static readonly int ORGAN = 9;
    public static readonly int BELL = 15;
    public static readonly int BALLISTA = 36;
    public static readonly int LANTERN = 39;
    public static readonly int BURP = 24;
    public static readonly int HOLY_BOOM = 2;

    public static readonly int RallyMonk = 49;
    public static readonly int HollyBooze = 45;

    public FragmentTypeData(GameServer.FragmentLibItem libItem)
    {
        id = libItem.id;
        title = libItem.title;
    }

    public override string ToString()
    {
        return string.Format("{0}:{1}", id, title);
    }

    public static readonly Dictionary<int, FragmentTypeData> FragmentTypeDic = new Dictionary<int, FragmentTypeData>(12);
    public static readonly Dictionary<int, List<int>> GroupDic = new Dictionary<int, List<int>>(6);
    
    public static void Load(GameServer.JSONContainer lib)
    {
        FragmentTypeDic.Clear();
        GameServer.FragmentLibItem[] items = lib.response.fragment;
        Debug.AssertFormat(items.Length > 0, "Список фрагментов - не найден!");
        
        foreach (GameServer.FragmentLibItem item in items) {
            FragmentTypeDic.Add(item.id, new FragmentTypeData(item));
        }
	        
        // GroupDic is cleared only after the fragments load, so an exception in the fragment loop
        // leaves the previous groups in place.
        GroupDic.Clear();
        GameServer.FragmentGroupLibItem[] fragmentGroups = lib.response.fragmentGroup;
        
        foreach (GameServer.FragmentGroupLibItem fragmentGroup in fragmentGroups) {
            List<int> data = new List<int>(fragmentGroup.list.Length);
            
            foreach (int fragmentId in fragmentGroup.list) {
                // Unknown ids are logged and dropped, so a group can be shorter than its source
                // list; a group made only of unknown ids is still added, empty.
                if (FragmentTypeDic.ContainsKey(fragmentId)) {
                    data.Add(fragmentId);
                } else {
                    Debug.LogErrorFormat("fragmentGroup {0}: Can't find fragment {1}", fragmentGroup.id, fragmentId);
                }
            }
            
            GroupDic.Add(fragmentGroup.id, data);
        }
    }

    /// <summary>
    /// Checks the ids one by one and returns the first match. Most ids get a tower icon looked up
    /// by sprite name. The two buff fragments take the preview icon of the first entry in the
    /// matching BuffTypeData list.
    /// </summary>
    public static UnityEngine.Sprite GetSprite(int id)
    {
        if (id == SALT_CATAPULT)
        {
            return Main.Instance.Sprites.GetTowerIconSprite("Big3");

        }
        if (id == HOLY_POST_FIRST)
        {
            return Main.Instance.Sprites.GetTowerIconSprite("holy_garrison_ico_01");
        }
        if (id == HOLY_POST_SECOND)
        {
            return Main.Instance.Sprites.GetTowerIconSprite("holy_garrison_ico_03");
        }
        if (id == ORGAN)
        {
            return Main.Instance.Sprites.GetTowerIconSprite("Big7");
        }
        if (id == BELL)
        {
            return Main.Instance.Sprites.GetTowerIconSprite("Big14");
        }
        if (id == BALLISTA)
        {
            return Main.Instance.Sprites.GetTowerIconSprite("Big13");
        }
        if (id == LANTERN)
        {
            return Main.Instance.Sprites.GetTowerIconSprite("Big25");
        }
        if (id == BURP)
        {
            return Main.Instance.Sprites.GetTowerIconSprite("Big28");
        }
        if (id == HOLY_BOOM)
        {
            return Main.Instance.Sprites.GetTowerIconSprite("Big5");
        }
        if (id == RallyMonk)
        {
            return BuffIconLoader.GetSprite(BuffTypeData.RallyMonk[0], BuffIconLoader.Type.preview);
        }
        if (id == HollyBooze)
        {
            return BuffIconLoader.GetSprite(BuffTypeData.HollyBooze[0], BuffIconLoader.Type.preview);
        }
        // Any other id, including 0 or an id absent from FragmentTypeDic, logs an error and yields
        // a null sprite, which the fragment items' Sprite properties pass on.
        Debug.LogErrorFormat("Can't find fragment sprite for id {0}", id);
        return null;
    }
    
    /// <summary>
    /// Maps a fragment id to the first id in the matching TowerTypeData array; RallyMonk and
    /// HollyBooze have no branch here.
    /// </summary>
    public static int GetTowerId(int id)
    {
        if (id == SALT_CATAPULT)
        {
            return TowerTypeData.SALT_CATAPULT[0];

        }
        if (id == HOLY_POST_FIRST)
        {
            return TowerTypeData.HOLY_POST_FIRST[0];
        }
        if (id == HOLY_POST_SECOND)
        {
            return TowerTypeData.HOLY_POST_SECOND[0];
        }
        if (id == ORGAN)
        {
            return TowerTypeData.ORGAN[0];
        }
        if (id == BELL)
        {
            return TowerTypeData.BELL[0];
        }
        if (id == BALLISTA)
        {
            return TowerTypeData.BALLISTA[0];
        }
        if (id == LANTERN)
        {
            return TowerTypeData.LANTERN[0];
        }
        if (id == BURP)
        {
            return TowerTypeData.BURP[0];
        }
        if (id == HOLY_BOOM)
        {
            return TowerTypeData.HOLY_BOOM[0];
        }

        // 0 stands for no tower, covering the two buff fragments and any unlisted id, so callers
        // must treat 0 as absent.
        return 0;
    }
}
