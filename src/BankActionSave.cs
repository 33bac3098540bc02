/*
 * Keeps the player's bank offer ("action") state and per-level loss counts, and mirrors both into
 * the player's save data. Load fills two dictionaries from a PlayerSave. After that, the Start,
 * purchase, show and loss methods change them, and each change rewrites the whole matching save
 * list and calls playerModel.Save. GetAvailableAction returns the first ordinary offer whose
 * targeting, buy limit, time window and unlock level allow it. The loss-triggered offer is handled
 * apart, through AppendLevelLose, LoseStockLevelId and StartLoseAction. Load adds entries without
 * clearing, so it must run once per instance before any other call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BankActionSave
{
    /// <summary>
    /// Id of the loss-triggered offer. GetAvailableAction skips it, and the lose methods manage it
    /// under this key.
    /// </summary>
    private const int LOSE_ACTION_ID = 6;

    /// <summary>
    /// Offer id mapped to its runtime state. An entry exists once the offer has been started, or
    /// bought without being started.
    /// </summary>
    private readonly Dictionary<int, ActionItem> _stockDic = new Dictionary<int, ActionItem>();
    /// <summary>
    /// Level id mapped to the number of recorded losses. An entry is removed when a lose offer
    /// starts for that level or a purchase is tied to it.
    /// </summary>
    private readonly Dictionary<int, int> _levelLoseDict = new Dictionary<int, int>();

    /// <summary>
    /// Resolved through the Main singleton on every access, so Main.Instance.player must exist
    /// before any method here runs.
    /// </summary>
    private PlayerModel playerModel
    {
        get
        {
            return Main.Instance.player.Model;
        }
    }

    public bool HasItem(int itemTypeId)
    {
        return _stockDic.ContainsKey(itemTypeId);
    }

    /// <summary>
    /// Returns the current index into the offer's bankItemList. It returns -1 and logs an error
    /// when the offer was never started.
    /// </summary>
    public int GetActionLevel(BankActionData data)
    {
        ActionItem item;
        if (_stockDic.TryGetValue(data.id, out item))
        {
            return item.levelPrice;
        }

        Debug.LogErrorFormat("can't find ActionItem {0}", data.title);
        return -1;
    }

    public bool IsStockShown(BankActionData data)
    {
        return _stockDic.ContainsKey(data.id) && _stockDic[data.id].wasShown;
    }

    /// <summary>
    /// Remaining time in GetTimestamp units, computed as start plus duration minus now. For
    /// example, start 1000, duration 3600 and now 2000 give 2600. It returns 0 for null data, an
    /// unknown id, or a startStamp of 0 or less, and a purchase sets startStamp to 0. After expiry
    /// the result goes negative, so callers test for values of 0 or less.
    /// </summary>
    public int StockLeftedTime(BankActionData data)
    {
        if (data == null)
            return 0;

        var now = PFExtensions.PFExtension.GetTimestamp();
        ActionItem item;
        if (_stockDic.TryGetValue(data.id, out item) == false)
        {
            return 0;
        }

        if (item.startStamp <= 0)
        {
            return 0;
        }

        return item.startStamp + data.duration - now;
    }

    /// <summary>
    /// Walks BankActionData.itemDic in dictionary order and returns the first match, or null. A
    /// started offer needs time left and, when limit is above 0, fewer buys than limit. An
    /// unstarted offer needs the last opened base level to reach minLocationId.
    /// </summary>
    public BankActionData GetAvailableAction()
    {
        foreach (var action in BankActionData.itemDic.Values)
        {
            if (action.id == LOSE_ACTION_ID)
                continue;

            if (IsTargetingFit(action.targeting) == false)
                continue;

            if (HasHeroFromAction(action))
                continue;

            ActionItem actionItem;
            if (_stockDic.TryGetValue(action.id, out actionItem))
            {
                // A bought offer has startStamp 0, so it is skipped here until StartNewAction or
                // StartLoseAction restarts it.
                if (StockLeftedTime(action) <= 0)
                    continue;

                if (action.limit > 0 && actionItem.buyCount >= action.limit)
                    continue;
            }
            else
            {
                if (playerModel.GetLastOpenedBaseLevel() < action.minLocationId)
                    continue;
            }

            return action;
        }

        return null;
    }

    /// <summary>
    /// Returns the level id the lose offer should target, or 0 for none. A running lose offer keeps
    /// its level. Otherwise it takes the first level whose loss count reaches
    /// targeting.levelLoseCount, skipping the level the expired offer used. For example, with a
    /// threshold of 3, counts {12:2, 15:3} and an expired offer on 15, the result is 0.
    /// </summary>
    public int LoseStockLevelId()
    {
        var action = BankActionData.LoseAction;
        if (playerModel.GetLastOpenedBaseLevel() < action.minLocationId)
            return 0;

        // try to find already active
        ActionItem actionItem;
        int closedLevel = 0;

        if (_stockDic.TryGetValue(LOSE_ACTION_ID, out actionItem))
        {
            if (StockLeftedTime(action) > 0)
            {
                return actionItem.levelId;
            }

            //закончить и попробовать найти новый
            closedLevel = actionItem.levelId;
        }

        // try to find new
        foreach (var levelId in _levelLoseDict)
        {
            if (levelId.Value < action.targeting.levelLoseCount)
                continue;

            if (levelId.Key == closedLevel)
                continue;

            return levelId.Key;
        }

        return 0;
    }

    /// <summary>
    /// True only for a hero-stock offer with bank items whose drop's first Hero resource is already
    /// in boughtHeroList. GetAvailableAction uses it to hide heroes the player already owns.
    /// </summary>
    bool HasHeroFromAction(BankActionData data)
    {
        if (data.bankItemList.Count == 0)
        {
            return false;
        }

        if (data.BankType.type != BankTypeData.HERO_STOCK_TYPE)
        {
            return false;
        }
        var item = data.BankType.drop.ResourceList.FirstOrDefault(f => f.ResourceType == ResourceType.Hero);
        if (item == null)
        {
            return false;
        }

        return playerModel.boughtHeroList.Contains(item.TypeId);
    }

    /// <summary>
    /// Null targeting never fits. Payment amount and payment count must each lie in the inclusive
    /// range from great to less.
    /// </summary>
    bool IsTargetingFit(TargetingData data)
    {
        if (data == null)
            return false;

        bool payment = Main.Instance.paymentAmount >= data.paid.great && Main.Instance.paymentAmount <= data.paid.less
                       && Main.Instance.paymentCount >= data.paidCount.great && Main.Instance.paymentCount <= data.paidCount.less;


        // Repeats LoseStockLevelId's search without the time check: a threshold of 0 always
        // passes, otherwise some level other than the lose offer's current level needs enough
        // losses.
        bool loose = false;
        if (data.levelLoseCount == 0)
        {
            loose = true;
        }
        else
        {
            var closedLevel = 0;
            ActionItem actionItem;

            if (_stockDic.TryGetValue(LOSE_ACTION_ID, out actionItem))
            {
                closedLevel = actionItem.levelId;
            }

            foreach (var levelId in _levelLoseDict)
            {
                if (levelId.Value < data.levelLoseCount)
                    continue;

                if (levelId.Key == closedLevel)
                    continue;

                loose = true;
                break;
            }
        }

        return payment && loose;
    }

    /// <summary>
    /// Ignores level 0, levels below the lose offer's minLocationId, and levels already complete.
    /// It otherwise adds one to the count, starting at 1, and saves.
    /// </summary>
    public void AppendLevelLose(int levelId)
    {
        if (levelId == 0)
            return;

        if (levelId < BankActionData.LoseAction.minLocationId)
            return;

        if (playerModel.IsLocationComplete(levelId))
            return;

        if (_levelLoseDict.ContainsKey(levelId))
        {
            _levelLoseDict[levelId]++;
        }
        else
        {
            _levelLoseDict.Add(levelId, 1);
        }

        SaveLose();
        Debug.LogFormat("Level {0}: Lose {1}", levelId, _levelLoseDict[levelId]);
    }

    /// <summary>
    /// Only saves when an entry was actually removed.
    /// </summary>
    public void BreakLevelLose(int levelId)
    {
        if (_levelLoseDict.ContainsKey(levelId) == false)
        {
            return;
        }

        _levelLoseDict.Remove(levelId);
        SaveLose();
    }

    /// <summary>
    /// startStamp 0 means stopped or bought. levelId is set only for the lose offer, and levelPrice
    /// indexes the offer's bankItemList.
    /// </summary>
    class ActionItem
    {
        public int startStamp;
        public int buyCount;
        public bool wasShown;
        public int levelId;
        public int levelPrice;
        public bool wasPaid;
    }

    /// <summary>
    /// Does nothing if the offer already has an entry, so an existing offer is never restarted
    /// here.
    /// </summary>
    public void StartNewAction(BankActionData data)
    {
        if (data == null)
            return;

        ActionItem item = null;
        if (_stockDic.ContainsKey(data.id))
        {
            return;
        }

        //уменьшаем счетчик для акций, которые сбрасываются каждый день
        foreach (var actionItem in _stockDic)
        {
            if (BankActionData.itemDic[actionItem.Key].limitReset)
            {
                actionItem.Value.buyCount = 0;
            }
        }

        // The starting price index is the middle of the list, so 5 items give 2 and 4 items give
        // 2.
        item = new ActionItem {startStamp = PFExtensions.PFExtension.GetTimestamp(), levelId = 0, buyCount = 0, wasShown = false, levelPrice = data.bankItemList.Count / 2, wasPaid = false};
        _stockDic.Add(data.id, item);

        SaveStock();
    }

    /// <summary>
    /// Returns false when the lose offer already targets this level. Otherwise it restarts the
    /// offer's timer on the new level, keeping buyCount and levelPrice, or creates the offer at the
    /// middle price. It then clears that level's loss count and saves. The limitReset counters are
    /// zeroed even when it returns false.
    /// </summary>
    public bool StartLoseAction(int levelId)
    {
        //уменьшаем счетчик для акций, которые сбрасываются каждый день
        foreach (var actionItem in _stockDic)
        {
            if (BankActionData.itemDic[actionItem.Key].limitReset)
            {
                actionItem.Value.buyCount = 0;
            }
        }

        ActionItem item = null;
        if (_stockDic.TryGetValue(LOSE_ACTION_ID, out item))
        {
            if (item.levelId == levelId)
            {
                return false;
            }

            item.startStamp = PFExtensions.PFExtension.GetTimestamp();
            item.levelId = levelId;
            item.wasPaid = false;
        }
        else
        {
            item = new ActionItem {startStamp = PFExtensions.PFExtension.GetTimestamp(), levelId = levelId, buyCount = 0, wasShown = false, levelPrice = BankActionData.LoseAction.bankItemList.Count / 2, wasPaid = false};
            _stockDic.Add(LOSE_ACTION_ID, item);
        }

        BreakLevelLose(levelId);

        SaveStock();

        Debug.LogFormat("StartLoseAction: level {0} price {1}", item.levelId, item.levelPrice);
        return true;
    }

    /// <summary>
    /// A known offer gets one more buy, a stopped timer and the paid flag, and its level's loss
    /// count is cleared. Its price index rises by one, up to the last item: with 4 items, 2 becomes
    /// 3 and then stays 3. An unknown id logs an error and is added as bought once at price index
    /// 0.
    /// </summary>
    public void OnPurchaseSucess(BankActionData data)
    {
        if (_stockDic.ContainsKey(data.id))
        {
            _stockDic[data.id].buyCount++;
            _stockDic[data.id].startStamp = 0;
            _stockDic[data.id].wasPaid = true;

            BreakLevelLose(_stockDic[data.id].levelId);

            if (_stockDic[data.id].levelPrice < data.bankItemList.Count - 1)
                _stockDic[data.id].levelPrice++;

            Debug.LogFormat("BankActionSave.OnPurchaseSucess");
        }
        else
        {
            Debug.LogErrorFormat("Can't find start BankAction {0}: {1}", data.id, data.title);
            _stockDic.Add(data.id, new ActionItem {startStamp = 0, buyCount = 1, wasPaid = true});
        }


        SaveStock();
    }

    /// <summary>
    /// Only offers that already have an entry can be marked shown.
    /// </summary>
    public void OnShowStock(BankActionData data)
    {
        if (!_stockDic.ContainsKey(data.id))
            return;

        _stockDic[data.id].wasShown = true;
        SaveStock();
    }

    /// <summary>
    /// Rebuilds stockStartStamp from the dictionary rather than patching it, so the save always
    /// matches the in-memory state.
    /// </summary>
    private void SaveStock()
    {
        playerModel.currentData.stockStartStamp.Clear();
        foreach (var stock in _stockDic)
        {
            playerModel.currentData.stockStartStamp.Add(new PlayerSave.Stock
            {
                id = stock.Key,
                startTimestamp = stock.Value.startStamp,
                buyCount = stock.Value.buyCount,
                wasShown = stock.Value.wasShown,
                levelId = stock.Value.levelId,
                levelPrice = stock.Value.levelPrice,
                wasPaid = stock.Value.wasPaid
            });
        }

        playerModel.Save();
    }

    /// <summary>
    /// Rebuilds levelLose from _levelLoseDict, then persists.
    /// </summary>
    void SaveLose()
    {
        playerModel.currentData.levelLose.Clear();
        foreach (var lose in _levelLoseDict)
        {
            playerModel.currentData.levelLose.Add(new PlayerSave.LocationLose {id = lose.Key, count = lose.Value});
        }

        playerModel.Save();
    }

    /// <summary>
    /// Uses Add, so duplicate ids in the save, or a second call, throw.
    /// </summary>
    public void Load(PlayerSave data)
    {
        foreach (var stock in data.stockStartStamp)
        {
            _stockDic.Add(stock.id, new ActionItem
            {
                startStamp = stock.startTimestamp,
                buyCount = stock.buyCount,
                wasShown = stock.wasShown,
                levelId = stock.levelId,
                levelPrice = stock.levelPrice,
                wasPaid = stock.wasPaid
            });
        }

        foreach (var lose in data.levelLose)
        {
            _levelLoseDict.Add(lose.id, lose.count);
        }
    }
}
