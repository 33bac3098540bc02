/*
 * Loads chest types from the server library, each with an open time, an early-open price, a
 * purchase price, a drop and a fragment count. They are stored in a static dictionary by id that
 * Load clears and refills. ChestDropData and ChestViewDropData read their titles from it.
 */
using System;
using System.Collections.Generic;
using GameServer;

public class ChestTypeData 
{
    public const string pathPrefab = "Chest/chest";

    public const int misticalChestId = 8;

    public int id;                 // id
    public string title;           // локализация тип сундука
    public string description;     // описание сундука
    public int time;               // время открытия сундука
    public ResourceData openPrice; // цена за досрочного открытия сундука
    public ResourceData price;     // цена за покупку сундука
    public readonly ResourceData drop;     // дроп
    public int fragmentCount;                // количество смерждение для карты смерждения

    public ChestTypeData(ChestLibItem libItem)
    {
        id = libItem.id;
        title = libItem.title;
        description = libItem.description;
        time = libItem.time;
        // The prices use the ResourceData constructor without a debug tag; only the drop is tagged
        // with the chest id.
        openPrice = new ResourceData(libItem.openPrice);
        price = new ResourceData(libItem.price);
        drop = new ResourceData(libItem.drop, String.Format("ChestTypeData {0}", id));
        fragmentCount = libItem.fragmentsAmount;
    }

    /// <summary>
    /// A repeated id in the library makes Add throw during Load.
    /// </summary>
    public static readonly Dictionary<int, ChestTypeData> chestDic = new Dictionary<int, ChestTypeData>();

    public static void Load(JSONContainer lib) 
    {
        chestDic.Clear();        

        foreach (var item in lib.response.chest) 
        {
            chestDic.Add(item.id, new ChestTypeData(item));            
        }
    }
}
