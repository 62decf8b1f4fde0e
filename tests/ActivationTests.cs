using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// One class: the engine's state is static, so the tests run one at a time.
public class ActivationTests
{
    readonly string savePath;

    public ActivationTests() {
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        SystemInfo.deviceUniqueIdentifier = "device-1";
        savePath = Application.persistentDataPath + "/sisiaki.kegeos";
    }

    // Builds the activation scene and plays its first frame.
    static KEGeoSAuthManager StartScene(string regUrl = null) {
        KEGeoSAuthManager auth = (KEGeoSAuthManager)ActivationScene.Build(regUrl)[0];
        Engine.Frame();
        return auth;
    }

    static string Printed(Action action) {
        TextWriter console = Console.Out;
        StringWriter printed = new StringWriter();
        Console.SetOut(printed);
        try {
            action();
        }
        finally {
            Console.SetOut(console);
        }
        return printed.ToString();
    }

    [Fact]
    public void StartShowsTheNotActivatedMenuWithoutAValidSave() {
        StartScene();
        Assert.StartsWith("scene=Activation panels=GameStartMenuDeactivated ", ActivationScene.State());

        Sisiaki.Bikha();
        StartScene();
        Assert.StartsWith("scene=Activation panels=GameStartMenuDeactivated ", ActivationScene.State());
    }

    [Fact]
    public void MenusOpenAndGoBack() {
        KEGeoSAuthManager auth = StartScene();
        auth.LoadActivateGamePanel();
        Assert.StartsWith("scene=Activation panels=cardInfoPanel ", ActivationScene.State());
        auth.CloseCardInfoPnlMenu();
        auth.OpenMpesaInfoPnlMenu(true);
        Assert.StartsWith("scene=Activation panels=mPesaInfoPanel ", ActivationScene.State());
        auth.OpenAuthMenu(true);
        Assert.StartsWith("scene=Activation panels=mPesaAuthMenu ", ActivationScene.State());
        auth.CloseMpesaAuthMenu();
        auth.CloseMpesaInfoPnlMenu();
        Assert.StartsWith("scene=Activation panels=ActivateGameMethod ", ActivationScene.State());

        auth.OpenCardInfoPnlMenu(true);
        auth.OpenCardAuthMenu(true);
        Assert.StartsWith("scene=Activation panels=cardAuthMenu ", ActivationScene.State());
        auth.CloseCardAuthMenu();
        Assert.StartsWith("scene=Activation panels=cardInfoPanel ", ActivationScene.State());
        auth.CloseActivateGamePanel();
        Assert.StartsWith("scene=Activation panels=GameStartMenuDeactivated ", ActivationScene.State());

        auth.ResponsePanel.gameObject.SetActive(true);
        auth.responseBackButton();
        auth.ResponsePanelCard.gameObject.SetActive(true);
        auth.responseCardBackButton();
        Assert.StartsWith("scene=Activation panels=cardAuthMenu,mPesaAuthMenu,GameStartMenuDeactivated ", ActivationScene.State());
    }

    [Fact]
    public void PayPageAndDemoOpen() {
        KEGeoSAuthManager auth = StartScene();
        Assert.Contains(auth.ChargeUrl, Printed(() => auth.OpenWebPay(true)));
        Assert.Contains("https://www.youtube.com/", Printed(() => auth.OpenWebDemo(true)));
    }

    [Fact]
    public void TrialLoadsTheFirstLevelWithoutActivating() {
        StartScene().LoadGameTrial();
        Assert.Equal("Level_1", SceneManager.GetActiveScene().name);
        Assert.False(File.Exists(savePath));
    }

    [Fact]
    public void EscapeAndQuitGameQuit() {
        KEGeoSAuthManager auth = StartScene();
        int quits = 0;
        Action quit = () => quits++;
        Application.quitting += quit;
        Input.Press(KeyCode.Escape);
        Engine.Frame();
        Engine.Frame();
        auth.QuitGame();
        Application.quitting -= quit;
        Assert.Equal(4, quits);
    }

    [Fact]
    public void GameLevelManagerLoadsALevel() {
        StartScene();
        GameObject.Find("Managers").GetComponent<GameLevelManager>().LoadScene("Level_2");
        Assert.Equal("Level_2", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void LoaderBarFillsAndWraps() {
        StartScene();
        for (int i = 1; i < 50; i++) {
            Engine.Frame();
        }
        Assert.EndsWith(" fill=1", ActivationScene.State());
        Engine.Frame();
        Assert.EndsWith(" fill=0", ActivationScene.State());
    }

    [Fact]
    public void SaveRoundTripsAndACutOffSaveReadsAsNull() {
        Nafaka nafaka = new Nafaka { dvID = "d", playerEmail = null, isAuth = "a", lastPlayed = new DateTime(2026, 1, 2), gameLevel = 3 };
        MemoryStream stream = new MemoryStream();
        nafaka.WriteTo(stream);
        byte[] bytes = stream.ToArray();
        Nafaka read = Nafaka.ReadFrom(new MemoryStream(bytes));
        Assert.Equal(("d", (string)null, "a", new DateTime(2026, 1, 2), 3), (read.dvID, read.playerEmail, read.isAuth, read.lastPlayed, read.gameLevel));
        Assert.Null(Nafaka.ReadFrom(new MemoryStream(bytes, 0, bytes.Length - 1)));
    }

    [Fact]
    public void CipherRoundTripsAndRefusesOtherText() {
        string printed = Printed(() => StartScene().TestEncrDecryPtion());
        Assert.Contains("Decrypted String ;String to be encripted", printed);
        Assert.DoesNotContain("Encrypted String ;String to be encripted", printed);
        Assert.Equal("device-1@games.example", BulaBula.FichuaFichua(FichaFicha.Kisakisa("device-1@games.example")));
        Assert.Equal("", BulaBula.FichuaFichua("isAuth"));
        Assert.Equal("", BulaBula.FichuaFichua(null));
    }
}
