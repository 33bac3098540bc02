/*
 * Each test starts the game through Harness and checks what the start leaves behind: the map
 * scene, the session count, the starting 550 of currency 5, the install id, the chosen language
 * and the registration the server keeps. Other tests break one part of the start, such as the
 * server connection, the registration, the bundle download or the save, and check that a new or
 * local game still follows. Each test sets up its own install and process state; any settings it
 * changes are put back in finally.
 */
using Garmerel.Native.Crossplatform;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartsANewGameThenFindsTheInstallAndTheSessionOnTheNextStart()
    {
        var main = Harness.StartGame();
        Assert.Equal("MapScene", SceneManager.GetActiveScene().name);
        Assert.Equal(1, main.sessionCount);
        Assert.Equal(550, main.player.Model.currencyDict[5]);
        string id = SharedPrefs.UniqueId;
        Assert.False(string.IsNullOrEmpty(id));
        // Switching the language before quitting lets the second start prove the choice is kept,
        // and that its locale text comes from that language's library.
        main.SwitchLang();
        var lang = main.CurrentLang;
        EngineLoop.Quit();

        // With newInstall false the saved prefs stay, so the same id, a second session and one
        // server registration are expected.
        main = Harness.StartGame(newInstall: false);
        Assert.Equal(2, main.sessionCount);
        Assert.Equal(lang, main.CurrentLang);
        Assert.Equal(id, SharedPrefs.UniqueId);
        Assert.Single(Newtonsoft.Json.Linq.JObject.Parse(Harness.Server.Kept())["registrations"]);
        Assert.Equal(Harness.Library(lang.ToString()).response.locale.loading, LocaleData.instance.loading);
    }

    [Fact]
    public void TheStartFetchesAndCachesTheFirstLocationsBundle()
    {
        Harness.StartGame();

        Assert.True(Caching.IsVersionCached(Main.staticUrl + LocationData.IconDic[1].BundleLink, 1));
        Assert.True(DLCManager.HasSprite("heroe_01.png"));
    }

    [Fact]
    public void WithoutAConnectionANewGameStartsOffline()
    {
        Harness.NewInstall();
        Harness.NewProcess();
        EngineLoop.Reset(Example.LoadScene.NAME);
        Example.LoadScene.Build();
        // The server URL points where no connection is made; finally restores it so later tests
        // reach the harness server.
        StandInSettings.ServerUrl = "http://127.0.0.1:9";
        try
        {
            EngineLoop.Launch();
            Harness.RunUntil(Example.Program.IsStartFinished);
            // Without a registration the id stays empty, yet the game still starts with a new
            // game's gold.
            Assert.Equal(string.Empty, SharedPrefs.UniqueId);
            Assert.Equal(550, Main.Instance.player.Model.currencyDict[5]);
        }
        finally
        {
            StandInSettings.ServerUrl = Harness.ServerUrl;
        }
    }

    [Fact]
    public void ARegistrationErrorLeavesTheIdEmptyAndStartsANewGame()
    {
        Harness.NewInstall();
        Harness.Server.FailNext("register", 1);

        var main = Harness.StartGame(newInstall: false);

        Assert.Equal(string.Empty, SharedPrefs.UniqueId);
        Assert.Equal(550, main.player.Model.currencyDict[5]);
    }

    [Fact]
    public void TryingAgainAfterAFailedBundleKeepsTheLocalSaveOverTheServers()
    {
        var main = Harness.StartGame();
        Garmerel.Server.GameServerAPI.SaveToServer(main.player.Model.currentData);
        Harness.RunUntil(() => Newtonsoft.Json.Linq.JObject.Parse(Harness.Server.Kept())["saves"].HasValues);
        // The server already holds the earlier save, so this progress exists only locally.
        main.player.SaveDebugProgress(1, true);
        EngineLoop.Quit();
        Harness.NewProcess();
        // With the cache cleared and the CDN an empty directory, the bundle fetch fails and the
        // alert shows; the CDN is restored before yes is pressed, so the retry succeeds.
        Caching.ClearCache();
        string cdn = Harness.Server.CdnDir;
        Harness.Server.CdnDir = System.IO.Directory.CreateTempSubdirectory().FullName;
        EngineLoop.Reset(Example.LoadScene.NAME);
        Example.LoadScene.Build();
        Harness.Blank(Resources.CreatePrefab("GUI/AlertPanel").AddComponent<UI.AlertPanel>());
        EngineLoop.Launch();
        Harness.RunUntil(() => Object.FindObjectOfType<UI.AlertPanel>() != null);
        System.IO.Directory.Delete(Harness.Server.CdnDir);
        Harness.Server.CdnDir = cdn;
        Harness.RunUntil(() => !Object.FindObjectOfType<UI.LoadSceneGUIManager>().IteractionLocked);

        ((UnityEngine.UI.Button)Example.LoadScene.Get(Object.FindObjectOfType<UI.AlertPanel>(), "yesBtn")).onClick.Invoke();

        // RunUntil gives whether the start finished within 30 seconds.
        Assert.True(EngineLoop.RunUntil(Example.Program.IsStartFinished, 30));
        Assert.True(Main.Instance.player.Model.IsLevelComplete(32));
    }

    [Fact]
    public void AnEmptySaveBecomesANewGame()
    {
        Harness.NewInstall();
        // An empty JSON object as the first save must load as a new game with no locations.
        PlayerPrefs.SetString("UserData" + PlayerModel.SaveType.First, "{}");

        var main = Harness.StartGame(newInstall: false);

        Assert.Equal(550, main.player.Model.currencyDict[5]);
        Assert.Empty(main.player.Model.LocationDict);
    }
}
