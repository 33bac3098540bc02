/*
 * Downloads the game's JSON library once per language, keeps each parsed JSONContainer, and later
 * gives the container for a chosen language to every static data class. Load must run before
 * LoadData. Load fills jsonContainer in langArray order through LoadFromJSON, which builds the
 * platform's request with GetUrl and waits on a WWW request. LoadData then empties the static
 * tables with ClearData and calls each data class's Load with the selected container. A failed
 * download leaves null in that language's slot.
 */
using GameServer;
using UnityEngine;

public class LibraryManager : MonoBehaviour
{
    /// <summary>
    /// Chooses the libver value that GetUrl adds to authvars. The and member adds none, while ios,
    /// gameroom and steam add their own names.
    /// </summary>
    public enum PlatformType
    {
        and,
        ios,
        gameroom,
        steam
    }

    /// <summary>
    /// Parsed libraries, one slot per langArray entry in the same order; a failed download leaves
    /// its slot null. Unity serializes this field because it is public on a MonoBehaviour.
    /// </summary>
    public JSONContainer[] jsonContainer;
    
    /// <summary>
    /// GetUrl reads this on every request, so changing it between Load calls changes which library
    /// variant is fetched.
    /// </summary>
    public PlatformType platform;

    /// <summary>
    /// Language codes sent as locale. Each code's index here is its index in jsonContainer.
    /// </summary>
    string[] langArray;

    /// <summary>
    /// langArray is set only here, so Load always fetches exactly two languages: ru at index 0 and
    /// en at index 1.
    /// </summary>
    public LibraryManager()
    {
        langArray = new string[]
        { 
            "ru",
            "en"
        };
    }
    /// <summary>
    /// Return the url of the corresponding platform version of the lib.json
    /// Depends on LibraryManager.PlatformType 
    /// </summary>
    /// <param name="lang"></param>
    /// <returns></returns>
    string GetUrl(string lang)
    {
        // Example: platform ios with lang en gives an authvars value that, once the %22 escapes
        // become quotes, is a JSON object with platformId 1, libver ios and locale en. lang is
        // inserted as it is, without escaping.
        switch(platform)
        {
            case PlatformType.and:
                {
                    return "http://web6.gamelib.example/td-and/lib/?authvars={%22platformId%22:1,%22locale%22:%22" + lang + "%22}"; 
                }
            case PlatformType.ios:
                {
                    return "http://web6.gamelib.example/td-and/lib/?authvars={%22platformId%22:1,%22libver%22:%22ios%22,%22locale%22:%22" + lang + "%22}";
                }
            case PlatformType.gameroom:
                {
                    return "http://web6.gamelib.example/td-and/lib/?authvars={%22platformId%22:1,%22libver%22:%22gameroom%22,%22locale%22:%22" + lang + "%22}";
                }
            case PlatformType.steam:
                {
                    return "http://web6.gamelib.example/td-and/lib/?authvars={%22platformId%22:1,%22libver%22:%22steam%22,%22locale%22:%22" + lang + "%22}";
                }
        }
        // Reached only when platform holds a value outside the four members, such as a cast
        // integer; the URL is then empty.
        return string.Empty;
    }

    /// <summary>
    /// Requires Load to have run. (int)langType must be a valid index into jsonContainer, whose
    /// slots follow langArray order.
    /// </summary>
    public void LoadData(Main.LangType langType)
    {
        // Runs first so the static tables hold nothing from an earlier call when the Load methods
        // below run.
        ClearData();
        JSONContainer lib = jsonContainer[(int)langType];

        // Every data class reads the same container, and the calls run in this fixed order.
        CurrencyTypeData.Load(lib);
        FragmentTypeData.Load(lib);
        ControlData.Load(lib);
        TagTypeData.Load(lib);
        ChapterData.Load(lib);
        ModificatorTypeData.Load(lib);
        ResistTypeData.Load(lib);
        SoldierTypeData.Load(lib);
        HeroTypeData.Load(lib);
        TowerStageData.Load(lib);
        TowerTypeData.Load(lib);
        BuffTypeData.Load(lib);
        EnemyTypeData.Load(lib);
        GroupTypeData.Load(lib);
        ChestTypeData.Load(lib);
        ObjectAssetData.Load(lib);
        TileAssetData.Load(lib);
        LocationData.Load(lib);
        LevelData.Load(lib);
        BankTypeData.Load(lib);
        LocaleData.Load(lib);
        HintData.Load(lib);
        AchievementData.Load(lib);
        DailyBonusData.Load(lib);
        DialogData.Load(lib);
        CharacterData.Load(lib);
        TargetingData.Load(lib);
        BankActionData.Load(lib);
        NotificationData.Load(lib);
        FortuneData.Load(lib);
    }

    /// <summary>
    /// Resets the static tables: ControlData loses its instance, and the other classes have their
    /// dictionaries emptied, two of them in ModificatorTypeData.
    /// </summary>
    private void ClearData()
    {
        ControlData.instance = null;
        CurrencyTypeData.itemDic.Clear();
        FragmentTypeData.FragmentTypeDic.Clear();
        TagTypeData.TagTypeDic.Clear();
        ChapterData.ChapterDic.Clear();
        ModificatorTypeData.ModificatorTypeDic.Clear();
        ModificatorTypeData.ModificatorGenDic.Clear();
        ResistTypeData.ResistTypeDic.Clear();
        SoldierTypeData.SoldierTypeDic.Clear();
        HeroTypeData.HeroTypeDic.Clear();
        TowerTypeData.itemDic.Clear();
        BuffTypeData.itemDic.Clear();
        EnemyTypeData.EnemyTypeDic.Clear();
        GroupTypeData.GroupTypeDic.Clear();
        ChestTypeData.chestDic.Clear();
        ObjectAssetData.ObjectAssetDic.Clear();
        TileAssetData.TileAssetDic.Clear();
        LevelData.LevelDic.Clear();
        LocationData.IconDic.Clear();
        BankTypeData.itemDic.Clear();
        HintData.itemDic.Clear();
        AchievementData.itemDic.Clear();
        DailyBonusData.itemDic.Clear();
        DialogData.itemDic.Clear();
        CharacterData.itemDic.Clear();
        BankActionData.itemDic.Clear();
        FortuneData.itemDic.Clear();
    }

    /// <summary>
    /// Downloads each language in turn and waits for each one, so it returns only after every
    /// request has ended.
    /// </summary>
    public void Load(System.Action callback = null)
    {
        // Replaces any earlier array, so a second Load discards the libraries parsed before it.
        jsonContainer = new JSONContainer[langArray.Length];
        for (int i = 0; i < langArray.Length; i++)
        {
            jsonContainer[i] = LoadFromJSON(langArray[i]);
        }
        // The callback runs even when a language failed and its slot is null, and it runs before
        // the log line below.
        if (callback != null)
        {
            callback.Invoke();
        }

        Debug.Log("Данные из Админки загружены в Клиент.");
    }

    /// <summary>
    /// Outside callers leave redirectCount at 0; each retry raises it by one.
    /// </summary>
    private JSONContainer LoadFromJSON(string lang, int redirectCount = 0)
    {
        WWW myWWW = new WWW(GetUrl(lang));
        // Polls isDone in a loop with no yield, so the caller waits here until the request ends.
        while (true)
        {        
            if (myWWW.isDone)
            {
                // A request error is logged, and the method returns null rather than throwing.
                if (!string.IsNullOrEmpty(myWWW.error))
                {
                    Debug.LogError(myWWW.error);
                    return null;
                }
                // A body that contains "redirect" is not parsed. The same language is requested
                // again instead, up to three times, as Server follows redirects; the fourth fails.
                if (myWWW.text.Contains("redirect"))
                {
                    if (redirectCount > 2)
                    {
                        Debug.LogError(myWWW.text);
                        return null;
                    }
                    return LoadFromJSON(lang, redirectCount + 1);
                }
                else
                {
                    // JsonUtility maps the body onto JSONContainer by field name, so no section is
                    // filled unless the body holds a response object.
                    return JsonUtility.FromJson<JSONContainer>(myWWW.text);
                }
            }
        }
    }
}
