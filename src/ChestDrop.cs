/*
 * Builds one drop entry from a Probability record by looking up its chest type.
 */
using PFExtensions;

public class ChestDrop
{
    public readonly ChestTypeData chest;
    public readonly int chance;

    public ChestDrop(ControlData.Probability prop)
    {
        // An unknown id returns early, leaving chest null and chance 0.
        if (!ChestTypeData.chestDic.ContainsKey(prop.id))
        {
            return;
        }
        chest = ChestTypeData.chestDic[prop.id];
        Debug.AssertFormat(chest != null, "Не найден сундук для дропа Probability: id {0}", prop.id);
        chance = prop.probability;
    }
}
