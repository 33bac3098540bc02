using System;
using System.Collections;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

public class LibraryTests
{
    [Theory]
    [InlineData("ru")]
    [InlineData("en")]
    public void EachLibraryFileFillsEveryTable(string lang)
    {
        var response = Harness.Library(lang).response;

        foreach (var field in typeof(JSONContainer.Response).GetFields())
        {
            object table = field.GetValue(response);
            Assert.True(table != null, field.Name);
            if (table is Array array)
                Assert.True(array.Length > 0, field.Name);
        }
        Assert.DoesNotContain("redirect", System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "data", "lib." + lang + ".json")));
    }

    [Fact]
    public void LoadDataFillsTheTablesFromTheChosenLanguage()
    {
        EngineLoop.Reset();
        var library = new GameObject("Library").AddComponent<LibraryManager>();
        library.jsonContainer = new[] { Harness.Library("ru"), Harness.Library("en") };

        library.LoadData(Main.LangType.ru);
        string ruTitle = LevelData.LevelDic[32].description;
        Assert.Equal(Harness.Library("ru").response.locale.loading, LocaleData.instance.loading);

        library.LoadData(Main.LangType.en);
        Assert.Equal(Harness.Library("en").response.locale.loading, LocaleData.instance.loading);
        Assert.NotEqual(ruTitle, LevelData.LevelDic[32].description);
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
    }

    public static TheoryData<string, Action<JSONContainer.Response>, Type> BrokenLibraries = new TheoryData<string, Action<JSONContainer.Response>, Type>
    {
        { "duplicate currency id", r => r.currency[1].id = r.currency[0].id, typeof(ArgumentException) },
        { "tower with an unknown tag", r => r.tower[0].tag = new[] { 9999 }, typeof(System.Collections.Generic.KeyNotFoundException) },
        { "missing enemy table", r => r.enemy = null, typeof(NullReferenceException) },
        { "wave of an unknown enemy", r => r.groupType[0].enemy[0].id = 9999, typeof(System.Collections.Generic.KeyNotFoundException) },
    };

    [Theory]
    [MemberData(nameof(BrokenLibraries))]
    public void LoadDataStopsOnABrokenLibrary(string what, Action<JSONContainer.Response> breakIt, Type error)
    {
        EngineLoop.Reset();
        var library = new GameObject("Library").AddComponent<LibraryManager>();
        var lib = Harness.Library("en");
        breakIt(lib.response);
        library.jsonContainer = new[] { lib, lib };

        Assert.True(error == Record.Exception(() => library.LoadData(Main.LangType.en))?.GetType(), what);
    }
}
