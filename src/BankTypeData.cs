/*
 * Bank products from the server library, each with a currency, amount, price, store pack id and
 * drop reward, kept in a static dictionary by id. Load skips items with an empty packId, so only
 * products that have a pack id can be found here or by GetByPackId.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BankTypeData
{
    public const int HERO_STOCK_TYPE = 2;
    public const int BUNDLE_STOCK_TYPE = 3;
    public const int DISCOUNTS_STOCK_TYPE = 4;
    public const int NOT_STOCK_TYPE = 5;
    public const string FORTUNE_PACK_ID = "paid_spin_1";

    public static readonly Dictionary<int, BankTypeData> itemDic = new Dictionary<int, BankTypeData>();

    public int id; //Идентификатор банк товара
    public string title; //Название банк товара
    public string description; //Описание банк товара
    public CurrencyTypeData currency; //Ссылка на тип валюты
    public int amount; //Количество
    public int price; //Цена
    public string packId; //Идентификатор инаппа из инастора
    /// <summary>
    /// Built from the library drop data and tagged with this item's id for debug messages.
    /// </summary>
    public readonly ResourceData drop; //Параметры дропа
    public int type; //Тип банк товара (золото,герой,гильдия,героя,баннер)
    public bool consumable; //Привидение покупки
    
    public BankTypeData(GameServer.BankLibItem libItem) {
        id = libItem.id;
        title = libItem.title;
        description = libItem.description;
        // The indexer throws if the currency id is not loaded; the assertion in Load reports the
        // same case first.
        currency = CurrencyTypeData.itemDic[libItem.currency];
        amount = libItem.amount;
        price = libItem.price;
        packId = libItem.packId;
        type = libItem.type;
        consumable = libItem.consumable;
        drop = new ResourceData(libItem.drop, String.Format("BankTypeData {0}", id));
    }

    /// <summary>
    /// Regular means the type equals NOT_STOCK_TYPE (5); every other type counts as a stock offer.
    /// </summary>
    public bool IsRegular { get { return type == NOT_STOCK_TYPE; } }

    /// <summary>
    /// Linear scan that returns the id of the first item with a matching packId, or 0 when none
    /// matches.
    /// </summary>
    public static int GetByPackId(string packId) {
        foreach (var item in itemDic.Values) {
            if (item.packId == packId) {
                return item.id;
            }
        }

        return 0;
    }

    public static void Load(GameServer.JSONContainer lib) 
    {
        itemDic.Clear();

        foreach (var item in lib.response.bank) 
        {
            Debug.AssertFormat(CurrencyTypeData.itemDic.ContainsKey(item.currency), "В банк итеме id {0} указана несуществующая валюта {1}", item.id, item.currency);

            // A null packId throws here.
            if (item.packId.Length > 0) 
            {
                itemDic.Add(item.id, new BankTypeData(item));
            }
        }
    }
}
