/*
 * Collects reward or price entries as IResourceItem objects in one shared list, built from price
 * library items, from drop library items, or from an existing item list. The library constructors
 * dispatch on each item's _id and pass it to a per-kind converter, which yields one or several
 * entries. Every read property filters, sums or searches ResourceList on each call, so results
 * follow any later change to the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// @data Всех ресурсов и констант id их типов
/// </summary>
public class ResourceData
{
    // тип валюты PriceLib
    private const int CURRENCY_PRICE_ID = 1;

    // предмет из PriceLib.
    private const int FRAGMENT_PRICE_ID = 4;

    // тип валюты DropLib
    private const int CURRENCY_DROP_ID = 1;

    // предмет из DropLib. Фрагменты королевств
    private const int FRAGMENT_DROP_ID = 2;

    // предмет из DropLib. Показ сундуков на карте
    private const int CHEST_VIEW_DROP_ID = 4;

    // предмет из DropLib. Временный бафф
    private const int BUFF_DROP_ID = 5;

    // предмет из DropLib. герои королевств
    private const int HERO_DROP_ID = 7;

    // предмет из DropLib. показ сундуков
    private const int CHEST_DROP_ID = 8;

    // предмет из DropLib. бонус опыта на время битвы
    private const int HERO_EXP_DROP_ID = 17;

    /// <summary>
    /// Создать из PriceLibItems
    /// </summary>
    /// <param name="priceLib"></param>
    public ResourceData(GameServer.PriceLibItem[] priceLib)
    {
        // A null array leaves ResourceList empty instead of throwing, because the field
        // initializer has already created the list before this body runs.
        if (priceLib == null)
            return;

        // Ids other than the two price ids are skipped silently, while the drop constructor logs
        // unknown ids.
        foreach (var item in priceLib)
        {
            if (item._id == CURRENCY_PRICE_ID)
            {
                if (item.data.options != null)
                    ResourceList.AddRange(CurrencyPriceData.GetCurrencyList(item));
            }
            else if (item._id == FRAGMENT_PRICE_ID)
            {
                if (item.data.options != null)
                    ResourceList.AddRange(FragmentPriceData.GetFragmentList(item));
            }            
        }
    }

    /// <summary>
    /// Создать из DropLibItems (GameEndStackStructure)
    /// </summary>
    /// <param name="dropLib"></param>
    public ResourceData(GameServer.DropLibItem[] dropLib, string debugInfo)
    {         
        if (dropLib == null)
            return;
        
        // Drop ids are numbered apart from price ids, so id 4 means chest view here but fragment
        // in price data.
        foreach (var item in dropLib)
        {            
            // Currency, fragment, buff and hero items may expand into several entries, and the
            // chest view, chest and hero experience kinds add one entry each. Unknown ids are
            // logged with debugInfo and dropped, and the loop goes on.
            if (item._id == CURRENCY_DROP_ID)
                ResourceList.AddRange(CurrencyDropData.GetCurrencyList(item, debugInfo));
            else if (item._id == FRAGMENT_DROP_ID)
                ResourceList.AddRange(FragmentDropData.GetFragmentList(item, debugInfo));
            else if (item._id == BUFF_DROP_ID)
                ResourceList.AddRange(BuffDropData.GetBuffList(item, debugInfo));
            else if (item._id == HERO_DROP_ID)
                ResourceList.AddRange(HeroDropData.GetHeroList(item, debugInfo));
            else if (item._id == CHEST_VIEW_DROP_ID)
                ResourceList.Add(new ChestViewDropData(item));
            else if (item._id == CHEST_DROP_ID)
                ResourceList.Add(new ChestDropData(item));
            else if (item._id == HERO_EXP_DROP_ID)
                ResourceList.Add(new HeroExpDropData(item));
            else
                Debug.LogErrorFormat("DropLibItem {0}: item._id {1}", debugInfo, item._id);
        }
    }

    /// <summary>
    /// Из отображаемых наград в GameEnd
    /// </summary>
    /// <param name="dropList"></param>
    public ResourceData(List<IResourceItem> dropList)
    {
        // Copies the item references into this instance's own list, so later changes to dropList
        // do not reach ResourceList.
        this.ResourceList.AddRange(dropList);
    }
    
    /// <summary>
    /// Readonly fixes only the reference, so callers can still add or remove items, and every
    /// getter below sees that.
    /// </summary>
    public readonly List<IResourceItem> ResourceList = new List<IResourceItem>();

    #region Получить по параметрам

    public int SumProbability
    {
		// Sums Probability over entries of every type. An empty list gives 0, and LINQ's int Sum
		// throws OverflowException past int.MaxValue.
		get { return this.ResourceList.Sum(f => f.Probability); }
    }

    public IEnumerable<IResourceItem> Currency
    {
		// Where is lazy, so the filter runs at each enumeration against whatever the list holds
		// then.
		get { return this.ResourceList.Where(f => f.ResourceType == ResourceType.Currency);}
    }

    public IEnumerable<IResourceItem> Fragment
    {
		get { return this.ResourceList.Where(f => f.ResourceType == ResourceType.Fragment); }
    }

    public IEnumerable<IResourceItem> Buff
    {
		get { return this.ResourceList.Where(f => f.ResourceType == ResourceType.Buff); }
    }

    public IEnumerable<IResourceItem> ChestView
    {
		get { return this.ResourceList.Where(f => f.ResourceType == ResourceType.ChestView); }
    }

    public IEnumerable<IResourceItem> Chest
    {
		get { return this.ResourceList.Where(f => f.ResourceType == ResourceType.Chest); }
    }

    public IEnumerable<IResourceItem> HeroExp
    {
		get { return this.ResourceList.Where(f => f.ResourceType == ResourceType.HeroExp); }
    }

    public int Silver
    {
        get
        {
            // Only the first currency entry with TypeId 1 counts: with quantities 30 then 20 the
            // result is 30, not 50, and a missing entry gives 0.
            var itemSilver = ResourceList.FirstOrDefault(item =>
                item.ResourceType == ResourceType.Currency && item.TypeId == 1);
            return itemSilver != null ? itemSilver.Quantity : 0;
        }
    }

    public int Star
    {
        get
        {
            // Same first-match rule as Silver, for currency TypeId 3.
            var item = ResourceList.FirstOrDefault(i =>
                i.ResourceType == ResourceType.Currency && i.TypeId == 3);
            return item != null ? item.Quantity : 0;
        }
    }

    public int Hard
    {
        get
        {
            var itemHard = ResourceList.FirstOrDefault(item =>
                item.ResourceType == ResourceType.Currency && item.TypeId == 2);
            return itemHard != null ? itemHard.Quantity : 0;
        }
    }

    public int Soft
    {
        get
        {
            var itemSoft = ResourceList.FirstOrDefault(item =>
                item.ResourceType == ResourceType.Currency && item.TypeId == 5);
            return itemSoft != null ? itemSoft.Quantity : 0;
        }
    }

    public bool HasChestView
    {
		get { return this.ResourceList.Any(f => f.ResourceType == ResourceType.ChestView); }
    }

    public bool HasChest
    {
		get { return this.ResourceList.Any(f => f.ResourceType == ResourceType.Chest); }
    }

    public bool HasCurrency
    {
		get { return this.ResourceList.Any(f => f.ResourceType == ResourceType.Currency); }
    }

    public bool HasFragment
    {
		get { return this.ResourceList.Any(f => f.ResourceType == ResourceType.Fragment); }
    }

    public bool HasBuff
    {
		get { return this.ResourceList.Any(f => f.ResourceType == ResourceType.Buff); }
    }

    public List<IResourceItem> ChestTypeList
    {
        get
        {
            // Unlike Chest, ToList takes a snapshot, so this list and ResourceList do not see each
            // other's later changes.
            return ResourceList.Where(item => item.ResourceType == ResourceType.Chest).ToList();
        }
    }

    #endregion

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();

        // Writes the count, a colon, then type/typeId/quantity per entry, so two entries give "2:
        // Currency/1/50 Chest/7/1".
        sb.AppendFormat("{0}:", ResourceList.Count);
        foreach (var item in ResourceList)
        {
            sb.AppendFormat(" {0}/{1}/{2}", item.ResourceType, item.TypeId, item.Quantity);
        }

        return sb.ToString();
    }
}
