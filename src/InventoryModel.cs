/*
 * Keeps currency and fragment balances as time-indexed curves, one HitPointModel per type id with
 * a 0 floor and a float.MaxValue cap. Drops and prices are written as short impulses that finish
 * at the given time, and balances are read back at a time, truncated to whole numbers for checks
 * and display. Serialize flattens both dictionaries into parallel key and value arrays, which the
 * replay constructor pairs up again by index.
 */
using System.Collections.Generic;
using GameServer;
using System.Text;
using UnityEngine;

public class InventoryModel
{
    public readonly LevelModel model;
    public readonly Dictionary<int, HitPointModel> currencyHistoryDic = new Dictionary<int, HitPointModel>(3);
    public readonly Dictionary<int, HitPointModel> fragmentHistoryDic = new Dictionary<int, HitPointModel>(10);
    
    /// <summary>
    /// One empty history per currency and fragment id in the type tables; a later lookup of an id
    /// not in those tables throws.
    /// </summary>
    public InventoryModel(LevelModel level)
    {
        model = level;
        foreach (var id in CurrencyTypeData.itemDic.Keys)
        {
            currencyHistoryDic.Add(id, new HitPointModel(float.MaxValue, 0f));
        }
        foreach (var id in FragmentTypeData.FragmentTypeDic.Keys)
        {
            fragmentHistoryDic.Add(id, new HitPointModel(float.MaxValue, 0f));
        }
    }

    /// <summary>
    /// Pairs keys[i] with values[i]; a repeated key makes Dictionary.Add throw.
    /// </summary>
    public InventoryModel(InventoryModelReplay replay, LevelModel level)
    {
        model = level;
        for (int i = 0; i < replay.currencyHistoryDicKeys.Length; i++)
        {
            currencyHistoryDic.Add(replay.currencyHistoryDicKeys[i], new HitPointModel(replay.currencyHistoryDicValues[i]));
        }
        for (int i = 0; i < replay.fragmentHistoryDicKeys.Length; i++)
        {
            fragmentHistoryDic.Add(replay.fragmentHistoryDicKeys[i], new HitPointModel(replay.fragmentHistoryDicValues[i]));
        }

    }

    

    /// <summary>
    /// Appends to resultList without clearing it: _id 1 builds a StarNeedItem, _id 2 a
    /// LevelNeedItem, any other entry is skipped; a null array adds nothing.
    /// </summary>
    public static void LoadFromLib(List<INeedItem> resultList, NeedLibItem[] needLib)
    {
        if (needLib == null)
        {
            return;
        }
        foreach (var need in needLib)
        {
            if (need._id == 1)
            {
                resultList.Add(new StarNeedItem(need));
                continue;
            }
            if (need._id == 2)
            {
                resultList.Add(new LevelNeedItem(need));
            }
        }
    }
    /// <summary>
    /// Resets every history to a single zero node while keeping all ids.
    /// </summary>
    internal void Clear()
    {
        foreach (var hitPointModel in currencyHistoryDic.Values)
        {
            hitPointModel.Clear();
        }
        foreach (var hitPointModel in fragmentHistoryDic.Values)
        {
            hitPointModel.Clear();
        }
    }
    /// <summary>
    /// For each reward, rolls 1 to 100 (the int overload of Random.Range excludes its upper bound)
    /// and drops it only when its probability is at least the roll, so 100 always drops and 0 never
    /// does. Amounts go in as short impulses finishing at time; items that are neither currency nor
    /// fragment drops are skipped.
    /// </summary>
    public void ApplyDrops(float time, List<IResourceItem> rewardList, float rewardMultiplier = 1f)
    {
        foreach (var droppedItem in rewardList)
        {
            var randomQuantityProbability = Random.Range(1, 101);
            if (droppedItem is CurrencyDropData)
            {
                CurrencyDropData deltaRes = droppedItem as CurrencyDropData;
                if (deltaRes.probability <= 0 || deltaRes.probability < randomQuantityProbability)
                {
                    continue;
                }
                // Draws from quantity to quantity + delta - 1; with delta 0 it is exactly
                // quantity.
                var randomQuantity = Random.Range(deltaRes.quantity, deltaRes.quantity + deltaRes.delta);                
                // A multiplier of 1 or more leaves currency unscaled; below 1 the amount is scaled
                // and rounded but kept at least 3. Example quantity 10 at 0.5 gives 5; quantity 4
                // gives 2, raised to 3.
                var amount = rewardMultiplier >= 1f ? randomQuantity : Mathf.Max(3f, Mathf.Round(randomQuantity * rewardMultiplier));
                HitPointModel hitPoint = currencyHistoryDic[deltaRes.typeData.id];
                hitPoint.AppendShortImpulse(time, amount);   // add
            }
            else if (droppedItem is FragmentDropData)
            {
                var fragmentDropRes = droppedItem as FragmentDropData;
                if (fragmentDropRes.probability <= 0 || fragmentDropRes.probability < randomQuantityProbability)
                {
                    continue;
                }
                var amount = fragmentDropRes.quantity;
                HitPointModel hitPoint = fragmentHistoryDic[fragmentDropRes.typeData.id];
                // Fragments are scaled by any multiplier, with no minimum; an amount that rounds
                // to 0 adds nothing because AppendShortImpulse ignores near-zero changes.
                hitPoint.AppendShortImpulse(time, Mathf.Round(amount * rewardMultiplier));//add
            }
        }
    }

    /// <summary>
    /// Sums randomly drawn amounts of one currency without touching any history, so repeated calls
    /// can differ. The roll here spans 1 to 99, and amounts are not scaled.
    /// </summary>
    public static int GetCurrency(List<IResourceItem> rewardList, int currencyId)
    {
        var result = 0;
        foreach (var droppedItem in rewardList)
        {
            if (droppedItem is CurrencyDropData)
            {
                var deltaRes = droppedItem as CurrencyDropData;
                if (deltaRes.typeData.id != currencyId)
                {
                    continue;
                }
                var randomQuantityProbability = Random.Range(1, 100);
                if (deltaRes.probability <= 0 || deltaRes.probability < randomQuantityProbability)
                {
                    continue;
                }
                var randomQuantity = Random.Range(deltaRes.quantity, deltaRes.quantity + deltaRes.delta);
                result += randomQuantity;// add
            }
        }
        return result;
    }

    /// <summary>
    /// Subtracts each price as a short impulse ending at time when the balance at time covers it; a
    /// price that cannot be covered is logged and skipped while the rest of the list is still
    /// charged.
    /// </summary>
    public void SubstractPrice(float time, List<IResourceItem> requirementList)
    {
        foreach (var require in requirementList)
        {
            if (require is CurrencyPriceData)
            {
                var resourcePrefab = require as CurrencyPriceData;
                // Currency prices are keyed by TypeId, fragment prices by typeData.id.
                var hitPoint = currencyHistoryDic[resourcePrefab.TypeId];
                if (hitPoint[time] >= resourcePrefab.Quantity)
                {
                    hitPoint.AppendShortImpulse(time, -resourcePrefab.Quantity);
                }
                else
                {
                    Debug.LogErrorFormat("SubstractPrice: {0} is not enough", CurrencyTypeData.itemDic[resourcePrefab.TypeId].title);
                }
            }
            else if (require is FragmentPriceData)
            {
                var resourcePrefab = require as FragmentPriceData;
                var hitPoint = fragmentHistoryDic[resourcePrefab.typeData.id];
                if (hitPoint[time] >= resourcePrefab.Quantity)
                {
                    hitPoint.AppendShortImpulse(time, -resourcePrefab.Quantity);
                }
                else
                {
                    Debug.LogErrorFormat("SubstractPrice: {0} is not enough", resourcePrefab.typeData.title);
                }
            }
        }
    }

    /// <summary>
    /// True when every currency and fragment price is covered at time; stops at the first shortfall
    /// and returns true for an empty list. Balances are truncated first, so 9.999 counts as 9
    /// against a price of 10.
    /// </summary>
    public bool HasPrice(float time, IEnumerable<IResourceItem> requirementList)
    {
        foreach (var require in requirementList)
        {
            if (require is CurrencyPriceData)
            {
                var resourcePrefab = require as CurrencyPriceData;
                var currencyCount = (int)currencyHistoryDic[resourcePrefab.TypeId][time];// get
                if (currencyCount < resourcePrefab.Quantity)
                {
                    return false;
                }
            }
            else if (require is FragmentPriceData)
            {
                var resourcePrefab = require as FragmentPriceData;
                var fragmentCount = (int)fragmentHistoryDic[resourcePrefab.typeData.id][time];// get
                if (fragmentCount < resourcePrefab.Quantity)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Builds 'title:quantity ' pairs for each currency type with a non-zero truncated balance at
    /// time, in itemDic order and with a trailing space; types without a history are skipped.
    /// </summary>
    public string GetMoney(float time)
    {
        var stringfy = new StringBuilder();
        foreach (var itemType in CurrencyTypeData.itemDic.Values)
        {
            HitPointModel stat;
            if (currencyHistoryDic.TryGetValue(itemType.id, out stat))
            {
                var quantity = (int)stat[time];
                if (quantity == 0)
                {
                    continue;
                }
                stringfy.AppendFormat("{0}:{1} ", itemType.title, quantity);
            }
        }
        return stringfy.ToString();
    }
    /// <summary>
    /// Truncated balance of currency id 1 at time.
    /// </summary>
    public int GetSoftMoney(float time)
    {
        HitPointModel hitpoint = currencyHistoryDic[1];
        return (int)hitpoint[time];
    }
    /// <summary>
    /// Reads currency id 2 at float.MaxValue, past every node, so the last node's value governs.
    /// </summary>
    public int Ruby { get { HitPointModel hitpoint = currencyHistoryDic[2]; return (int)hitpoint[float.MaxValue]; } }
    /// <summary>
    /// Same reading for currency id 5.
    /// </summary>
    public int Gold { get { HitPointModel hitpoint = currencyHistoryDic[5]; return (int)hitpoint[float.MaxValue]; } }
    /// <summary>
    /// Keys and serialized histories are written in the dictionary's enumeration order, so index i
    /// of each key array matches index i of its value array.
    /// </summary>
    public InventoryModelReplay Serialize()
    {
        var result = new InventoryModelReplay();
        result.currencyHistoryDicKeys = new int[currencyHistoryDic.Count];
        result.currencyHistoryDicValues = new HitPointModelReplay[currencyHistoryDic.Count];
        int i = 0;
        foreach (var item in currencyHistoryDic)
        {
            result.currencyHistoryDicKeys[i] = item.Key;
            result.currencyHistoryDicValues[i] = item.Value.Serialize();
            i++;
        }
        result.fragmentHistoryDicKeys = new int[fragmentHistoryDic.Count];
        result.fragmentHistoryDicValues = new HitPointModelReplay[fragmentHistoryDic.Count];
        int j = 0;
        foreach (var item in fragmentHistoryDic)
        {
            result.fragmentHistoryDicKeys[j] = item.Key;
            result.fragmentHistoryDicValues[j] = item.Value.Serialize();
            j++;
        }
        return result;
    }
}
