/*
 * Tests LibraryManager's loading of the game's data tables from JSON containers per language.
 * LoadData fills the static tables, locale and control data from the chosen language, and a second
 * call replaces the first language's text. A duplicated currency id makes LoadData throw
 * ArgumentException and leaves LevelDic empty. Load against a server whose library files only
 * redirect ends with both containers null.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Xunit;

public class LibraryTests
{
    [Fact]
    public void LoadDataFillsTheTablesFromTheChosenLanguage()
    {
        EngineLoop.Reset();
        var library = new GameObject("Library").AddComponent<LibraryManager>();
        // Both languages are given as containers; each LoadData call picks one by the LangType
        // passed.
        library.jsonContainer = new[] { Harness.Library("ru"), Harness.Library("en") };

        library.LoadData(Main.LangType.ru);
        // Level 32's Russian description is kept to show that loading English replaces it.
        string ruTitle = LevelData.LevelDic[32].description;
        Assert.Equal(Harness.Library("ru").response.locale.loading, LocaleData.instance.loading);

        library.LoadData(Main.LangType.en);
        Assert.Equal(Harness.Library("en").response.locale.loading, LocaleData.instance.loading);
        Assert.NotEqual(ruTitle, LevelData.LevelDic[32].description);
        // Every listed table must hold at least one entry after the English load.
        foreach (IDictionary table in new IDictionary[]
        {
            CurrencyTypeData.itemDic, FragmentTypeData.FragmentTypeDic, TagTypeData.TagTypeDic, ChapterData.ChapterDic,
            ModificatorTypeData.ModificatorTypeDic, ResistTypeData.ResistTypeDic, SoldierTypeData.SoldierTypeDic,
            HeroTypeData.HeroTypeDic, TowerTypeData.itemDic, BuffTypeData.itemDic, EnemyTypeData.EnemyTypeDic,
            GroupTypeData.GroupTypeDic, ChestTypeData.chestDic, ObjectAssetData.ObjectAssetDic, TileAssetData.TileAssetDic,
            LocationData.IconDic, LevelData.LevelDic, BankTypeData.itemDic, HintData.itemDic, AchievementData.itemDic,
            DailyBonusData.itemDic, DialogData.itemDic, CharacterData.itemDic, BankActionData.itemDic,
            NotificationData.itemDic, FortuneData.itemDic
        })
        {
            Assert.NotEmpty(table);
        }
        Assert.NotNull(ControlData.instance);
        // The last grade of an ability has its own value.
        Assert.Equal(5, ModificatorTypeData.ModificatorTypeDic[83].value);
    }

    [Fact]
    public void LoadDataStopsOnABrokenLibrary()
    {
        EngineLoop.Reset();
        var library = new GameObject("Library").AddComponent<LibraryManager>();
        var lib = Harness.Library("en");
        // The second currency takes the first one's id, so the two entries collide on the same
        // key.
        lib.response.currency[1].id = lib.response.currency[0].id;
        library.jsonContainer = new[] { lib, lib };

        Assert.Throws<ArgumentException>(() => library.LoadData(Main.LangType.en));
        // LevelDic stays empty after the exception.
        Assert.Empty(LevelData.LevelDic);
    }

    [Fact]
    public void LoadGivesUpOnALibraryServerThatKeepsRedirecting()
    {
        Harness.NewInstall();
        string dataDir = Harness.Server.DataDir;
        // The server's data folder is pointed at a new folder whose library files each hold only a
        // redirect answer.
        Harness.Server.DataDir = Path.Combine(StandInSettings.DataPath, "redirecting");
        Directory.CreateDirectory(Harness.Server.DataDir);
        foreach (var lang in new[] { "ru", "en" })
            File.WriteAllText(Path.Combine(Harness.Server.DataDir, "lib." + lang + ".json"), "{\"redirect\":{\"host\":\"127.0.0.1\",\"pid\":\"1\"}}");
        try
        {
            var library = new GameObject("Library").AddComponent<LibraryManager>();
            library.Load();
            // Both containers end as null, the same as a fresh two-slot array.
            Assert.Equal(new GameServer.JSONContainer[2], library.jsonContainer);
        }
        finally
        {
            // The original data folder is restored even on failure, so later tests read the real
            // library files.
            Harness.Server.DataDir = dataDir;
        }
    }
}
