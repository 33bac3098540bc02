/*
 * Loads dialogs from the server library into itemDic by id, each holding its phrases sorted by
 * their order value so readers can walk phraseList from front to back. A few fixed dialog ids are
 * exposed as constants for callers.
 */
using System.Linq;
using System.Collections.Generic;

public class DialogData
{
    public class PhraseData
    {
        public readonly int characterId;
        public readonly Side side;
        public readonly int order;
        public readonly string text;

        public PhraseData(GameServer.DialogLibItem.Phrases libItem)
        {
            characterId = libItem.character;
            // Only the exact string "left" maps to left; any other string, including other casing,
            // falls to right.
            side = libItem.side=="left"? Side.left : Side.right;
            order = libItem.order;
            text = libItem.text;
        }

        public enum Side
        {
            left,
            right
        }
    }

    public const int MAP_HERO_BTN_DIALOG_ID = 84;
    public const int MAP_MARKET_BTN_DIALOG_ID = 83;
    public const int MAP_BONUS_BTN_DIALOG_ID = 114;
    public const int NO_INTERNET_DIALOG_ID = 85;
    public const int ALREADY_PROGRESS_DIALOG_ID = 109;

    public readonly int id;
    public readonly List<PhraseData> phraseList = new List<PhraseData>();

    private DialogData(GameServer.DialogLibItem libItem)
    {
        id = libItem.id;

        foreach (GameServer.DialogLibItem.Phrases phraseLibItem in libItem.phrases) {
            phraseList.Add(new PhraseData(phraseLibItem));
        }

        // OrderBy is a stable sort, so phrases with equal order keep their library sequence; for
        // example, orders 2, 1, 2 give the 1 first, then the two 2s in input order.
        phraseList = phraseList.OrderBy(x => x.order).ToList();
    }

    public static readonly Dictionary<int, DialogData> itemDic = new Dictionary<int, DialogData>();
    public static void Load(GameServer.JSONContainer lib)
    {
        itemDic.Clear();
        foreach (GameServer.DialogLibItem item in lib.response.dialog) {
            itemDic.Add(item.id, new DialogData(item));
        }
    }
}
