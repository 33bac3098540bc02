/*
 * Loads characters from the server library into a static dictionary keyed by id; each holds only
 * an id and a name. The constants name known character ids used elsewhere. BankActionData resolves
 * its person field against this dictionary, so Load has to run before bank actions are built.
 */
using System.Collections.Generic;
using GameServer;

public class CharacterData
{
    /// <summary>
    /// Fixed ids matched against dictionary keys; nothing here checks them against the loaded data.
    /// </summary>
    public const int Bishop = 1;
    public const int Ebrosus = 2;
    public const int Johann = 3;
    public const int Jill = 4;
    public const int Monks = 5;
    public const int Metalliuga = 6;
    public const int Chaplain = 7;
    public const int Giant = 8;
    public const int Archocold = 9;
    public const int Guardians = 10;
    public const int Peasants = 11;
    public const int Doctor = 12;
    public const int Workers = 13;
    public const int Trader = 14;
    public const int Herald = 15;
    public const int Elerim = 16;
    public const int ErichBaptizer = 17;
    public const int Imp = 18;
    public const int AbbotSwity = 19;
    public const int SistersShadowOrder = 20;
    public const int DamnedSorcerer = 21;
    public const int Chest = 22;
    public const int WarlordOfHell = 23;
    public const int Lokir = 24;
    public const int SuspiciousMonks = 25;
    public const int Ebri = 26;
    public const int Johann2 = 27;
    public const int ZombieJill = 28;
    public const int ZombieJill2 = 29;
    public const int ZombieJill3 = 30;
    public const int Miners = 52;

    /// <summary>
    /// Load clears this dictionary first, and a repeated id in the library throws from
    /// Dictionary.Add.
    /// </summary>
    public static readonly Dictionary<int, CharacterData> itemDic = new Dictionary<int, CharacterData>();

    public readonly int id;     // идентификатор персонажа
    public readonly string name; // имя персонажа

    public CharacterData(CharacterLibItem libItem)
    {
        id = libItem.id;
        name = libItem.name;
    }

    public static void Load(JSONContainer lib)
    {
        itemDic.Clear();

        foreach (var item in lib.response.character)
        {
            itemDic.Add(item.id, new CharacterData(item));
        }
    }
}
