/*
 * Builds the registry of currency types from the server library. Load clears itemDic and adds one
 * entry per currency id. Price items elsewhere resolve their ids against itemDic, so Load has to
 * run before those items are read.
 */
using System.Collections.Generic;

public class CurrencyTypeData
{
    public enum Type
    {
        Silver      = 1,
        Ruby        = 2,
        Star        = 3,
        Experience  = 4,
        Gold        = 5,
        Chest       = 6,
        HeroBook
    }

    public readonly int id;
    public readonly string title;
    public readonly string name;
    public readonly string preview;
    public readonly bool isHard;

    public CurrencyTypeData(GameServer.CurrencyLibItem libItem)
    {
        id = libItem.id;
        title = libItem.title;
        name = libItem.name;
        preview = libItem.preview;
        // Only a type string exactly equal to "hardCurrency" marks a currency as hard; any other
        // value, including one with different casing, gives false.
        isHard = libItem.type.Equals("hardCurrency");
    }

    public static readonly Dictionary<int, CurrencyTypeData> itemDic = new Dictionary<int, CurrencyTypeData>();
    public static void Load(GameServer.JSONContainer lib)
    {
        itemDic.Clear();
        GameServer.CurrencyLibItem[] items = lib.response.currency;
        Debug.AssertFormat(items.Length > 0, "Список валют - не найден!");

        foreach (GameServer.CurrencyLibItem item in items) {
            // Dictionary.Add throws on a repeated id, so a duplicate in the library stops the load
            // with itemDic only partly filled.
            itemDic.Add(item.id, new CurrencyTypeData(item));
        }
    }

    public override string ToString()
    {
        return string.Format("{0}:{1}", id, title);
    }
}
