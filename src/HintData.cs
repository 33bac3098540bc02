/*
 * Sorts the server hints into groups during Load. The first hint becomes upgradeTowerHint, hints
 * with no levels go to commonHintList, and the rest are indexed per level in hintListForLevelDic.
 * Every hint is also kept in itemDic by id.
 */
using System.Linq;
using System.Collections.Generic;

public class HintData
{
    public static HintData upgradeTowerHint;

    public readonly int id;
    public readonly string title;
    public readonly string description;

    private HintData(GameServer.HintLibItem libItem)
    {
        id = libItem.id;
        title = libItem.title;
        description = libItem.description;
    }
    
    public static readonly Dictionary<int, HintData> itemDic = new Dictionary<int, HintData>();
    public static readonly Dictionary<int, List<HintData>> hintListForLevelDic = new Dictionary<int, List<HintData>>();
    public static readonly List<HintData> commonHintList = new List<HintData>();

    public static void Load(GameServer.JSONContainer lib)
    {
        itemDic.Clear();
        hintListForLevelDic.Clear();
        commonHintList.Clear();
        
        for(int i = 0; i < lib.response.hint.Length; i++) {
            var hintLibItem = lib.response.hint[i];
            var item = new HintData(hintLibItem);
            itemDic.Add(hintLibItem.id, item);

            // Position, not id, decides this: the first hint's levels are ignored, and it joins
            // neither the common list nor any level list.
            if (i == 0) {
                upgradeTowerHint = item;

            } else if (hintLibItem.levels.Count() == 0) {
                commonHintList.Add(item);
            
            } else {
                // A hint listing levels 3 and 5 is appended to both level lists; each list is
                // created the first time its level appears.
                foreach (int level in hintLibItem.levels) {
                
                    if (hintListForLevelDic.ContainsKey(level)) {
                        hintListForLevelDic[level].Add(item);
                    
                    } else {
                        hintListForLevelDic.Add(level, new List<HintData> { item });
                    }
                }
            }
        }
    }
}
