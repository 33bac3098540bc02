/*
 * Builds bank offers from the server library, each linking a character, a targeting entry, display
 * and timing settings, and a list of bank items resolved through BankTypeData. Load checks
 * references with debug assertions and then constructs each action, so CharacterData,
 * TargetingData, BankTypeData and LevelData must already be loaded. Other code reaches actions by
 * id, through LoseAction, or by reverse lookup from a bank item with GetByBankType.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BankActionData {
    public const int LEVEL_LOSE_TYPE = 6;

    /// <summary>
    /// Keyed by action id; LoseAction expects an entry under LEVEL_LOSE_TYPE.
    /// </summary>
    public static readonly Dictionary<int, BankActionData> itemDic = new Dictionary<int, BankActionData>();

    /// <summary>
    /// Bank items in the order the library lists them; a field whose id is missing from
    /// BankTypeData is skipped, so this list can be shorter than the field list.
    /// </summary>
    public List<BankTypeData> bankItemList = new List<BankTypeData>();
    
    public int id; //id из бд
    public string title; //название предложения
    public string description; //Описание предложения
    public CharacterData character; //Связанный чарктер
    public int duration; //Временой интервал для появлении окна с предложением
    public int minLocationId; //Минимальный id локации для появления окна с предложением
    public string type; //Тип предложения
    public int bankType; //Тип предложения
    public bool showDate; //Флаг показываем ли таймер
    public int limit; //Количество предложения
    public bool limitReset; //Флаг обновлять ли число предложения после закрытия приложения
    public TargetingData targeting; //Связанный тип таргетинга
    
    BankActionData(GameServer.BankActionLibItem libItem) {
        id = libItem.id;
        title = libItem.title;
        description = libItem.description;
        // An unknown person id falls back to the first loaded character, and this throws if no
        // characters are loaded.
        if (!CharacterData.itemDic.TryGetValue(libItem.person, out character)) {
            character = CharacterData.itemDic.Values.First();
        }
        // The library value is multiplied by 60, e.g. 5 becomes 300.
        duration = libItem.duration * 60;
        minLocationId = libItem.level;
        type = libItem.type;
        bankType = libItem.bankType;
        showDate = libItem.showDate;
        limit = libItem.limit;
        limitReset = libItem.limitReset;
        // An unknown targeting id only logs an error and leaves targeting null.
        if (!TargetingData.itemDic.TryGetValue(libItem.targeting, out targeting)) {
            Debug.LogErrorFormat("BankAction {0}: Can't find TargetingData id {1}", libItem.id, libItem.targeting);
        }

        Debug.AssertFormat(libItem.fields.Length > 0, "BankAction {0}: fields is empty!", libItem.id);
        foreach (var field in libItem.fields) {
            BankTypeData type;
            if (BankTypeData.itemDic.TryGetValue(field.id, out type)) {
                bankItemList.Add(type);
            }
        }
        Debug.AssertFormat(bankItemList.Count > 0, "BankAction {0}:{1} Can't find any bankItem!", libItem.id, libItem.title);
    }

    /// <summary>
    /// First bank item of the offer; throws if the list is empty.
    /// </summary>
    public BankTypeData BankType { get { return bankItemList[0]; } }

    /// <summary>
    /// Throws KeyNotFoundException when no action with id 6 was loaded.
    /// </summary>
    public static BankActionData LoseAction { get { return itemDic[LEVEL_LOSE_TYPE]; } }
    public bool HasChest
    {
        get
        {
            // True when the drop of any bank item in the offer has a chest view.
            return bankItemList.Any(item => item.drop.HasChestView);
        }
    }

    public static void Load(GameServer.JSONContainer lib) {
        itemDic.Clear();

        foreach (var item in lib.response.bankAction) {
            // The assertions only report problems; the action is still constructed and added when
            // a check fails.
            Debug.AssertFormat(
                CharacterData.itemDic.ContainsKey(item.person),
                "В акции id {0} указан несуществующий чарактер {1}",
                item.id,
                item.person);

            Debug.AssertFormat(
                LevelData.LevelDic.ContainsKey(item.level),
                "В акции id {0} указан несуществующий уровень {1}",
                item.id,
                item.level);

            foreach (var field in item.fields) {
                Debug.AssertFormat(
                    BankTypeData.itemDic.ContainsKey(field.id),
                    "В акции id {0} указан несуществующий банк айтем {1}",
                    item.id,
                    field.id);
            }

            itemDic.Add(item.id, new BankActionData(item));
        }
    }

    /// <summary>
    /// Returns the first action, in dictionary order, whose item list holds an item with the same
    /// id, or null when none does. A null argument throws.
    /// </summary>
    public static BankActionData GetByBankType(BankTypeData firstItem) {
        foreach (var action in itemDic.Values) {
            foreach (var item in action.bankItemList) {
                if (item.id == firstItem.id) {
                    return action;
                }
            }
        }

        return null;
    }
}
