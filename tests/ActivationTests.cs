/*
 * Drives the activation scene through ActivationScene.Build and the stub engine, against a
 * PlayerServer on a free loopback port. Each test gets a new persistent data folder and device id,
 * plays frames or calls manager methods directly, and then checks the State line, the active scene
 * name or the save file decrypted with BulaBula. The server and its set of paid codes are shared
 * by every test and only grow, so each test pays its own distinct codes.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// One class: the engine's state is static, so the tests run one at a time.
public class ActivationTests
{
    static readonly PlayerServer server;
    static readonly string regUrl;
    readonly string savePath;

    /// <summary>
    /// Runs once for the class. Serve is left running unawaited, so the listener answers requests
    /// for the rest of the process.
    /// </summary>
    static ActivationTests() {
        int port = FreePort();
        server = new PlayerServer(port);
        _ = server.Serve();
        regUrl = "http://127.0.0.1:" + port + "/api/Player/Register";
    }

    /// <summary>
    /// Every test gets a new temp folder, so no save from an earlier test is seen, and the device
    /// id is reset because one test changes it.
    /// </summary>
    public ActivationTests() {
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        SystemInfo.deviceUniqueIdentifier = "device-1";
        // The file the tests read back as the game's save.
        savePath = Application.persistentDataPath + "/sisiaki.kegeos";
    }

    // Builds the activation scene and plays its first frame.
    static KEGeoSAuthManager StartScene(string regUrl = null) {
        // Index 0 is the auth manager, because Build puts it first.
        KEGeoSAuthManager auth = (KEGeoSAuthManager)ActivationScene.Build(regUrl)[0];
        // The first frame runs Start on every behaviour, which is what picks the first panel
        // shown.
        Engine.Frame();
        return auth;
    }

    /// <summary>
    /// Binds to port 0 so the system picks a free port, then releases it. The port is only likely
    /// to still be free when it is used afterwards.
    /// </summary>
    static int FreePort() {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Throws if no save was written; tests that expect none check File.Exists instead.
    /// </summary>
    Nafaka ReadSave() {
        using (FileStream save = File.OpenRead(savePath)) {
            return Nafaka.ReadFrom(save);
        }
    }

    static void Type(string inputField, string text) {
        GameObject.Find(inputField).GetComponent<InputField>().text = text;
    }

    /// <summary>
    /// Captures what the action writes to the console, such as Debug.Log and OpenURL output in the
    /// stub. The finally restores the real console even if the action throws.
    /// </summary>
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

        // The second start follows Sisiaki.Bikha and must still land on the not-activated menu.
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
        // After both back buttons the two auth menus stay active beside the start menu. State
        // lists them in Panels order, not the order they were opened.
        Assert.StartsWith("scene=Activation panels=cardAuthMenu,mPesaAuthMenu,GameStartMenuDeactivated ", ActivationScene.State());
    }

    [Fact]
    public void MpesaCodeActivatesOnlyWhenPaidAndTheSaveOpensOnlyThisDevice() {
        // A port just freed has no listener, so the post fails as a network error. The message
        // then starts with the error text, matched by ".+".
        StartScene("http://127.0.0.1:" + FreePort() + "/api/Player/Register").AuthorizeCustomer();
        Assert.Matches("^scene=Activation panels=ResponsePanel,GameStartMenuDeactivated message=\".+ Check your internet connections or Server is down!!\" ", ActivationScene.State());

        KEGeoSAuthManager auth = StartScene(regUrl);
        // The server echoes the code it received, so "MP41" in the reply shows the code was sent
        // upper-cased with the space removed.
        Type("InputFieldCnfmCode", "mp 41");
        Type("InputFieldEmail", "player@example.com");
        auth.AuthorizeCustomer();
        Assert.StartsWith("scene=Activation panels=ResponsePanel,GameStartMenuDeactivated message=\"Confirmation code MP41 is not paid.\" ", ActivationScene.State());
        // A refused code writes no save.
        Assert.False(File.Exists(savePath));

        // The same manager retries after the code is paid; the fields still hold what was typed.
        server.PaidCodes.Add("MP41");
        auth.AuthorizeCustomer();
        Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
        Nafaka nafaka = ReadSave();
        // The three strings are stored encrypted, while gameLevel is stored as a plain 1.
        Assert.Equal(("device-1", "player@example.com", "isAuth", 1), (BulaBula.FichuaFichua(nafaka.dvID), BulaBula.FichuaFichua(nafaka.playerEmail), BulaBula.FichuaFichua(nafaka.isAuth), nafaka.gameLevel));

        // A start with a matching save goes straight to MainScene. With another device id, the
        // saved dvID no longer matches and the menu is shown.
        StartScene();
        Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
        SystemInfo.deviceUniqueIdentifier = "device-2";
        StartScene();
        Assert.StartsWith("scene=Activation panels=GameStartMenuDeactivated ", ActivationScene.State());
    }

    [Fact]
    public void CardCodeActivatesWhenPaid() {
        KEGeoSAuthManager auth = StartScene(regUrl);
        Type("InputFieldCnfmCode", "card7");
        auth.AuthorizeCardCustomer();
        Assert.StartsWith("scene=Activation panels=ResponsePanelCard,GameStartMenuDeactivated message=\"Confirmation code CARD7 is not paid.\" ", ActivationScene.State());

        server.PaidCodes.Add("CARD7");
        auth.AuthorizeCardCustomer();
        Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
        // With no email typed, the card path saves an address built from the device id, "device-1"
        // here.
        Assert.Equal("device-1@games.example", BulaBula.FichuaFichua(ReadSave().playerEmail));
    }

    [Fact]
    public void PayPageAndDemoOpen() {
        KEGeoSAuthManager auth = StartScene();
        // The stub's OpenURL prints the url, so it shows up in the captured text.
        Assert.Contains(auth.ChargeUrl, Printed(() => auth.OpenWebPay(true)));
        Assert.Contains("https://www.youtube.com/", Printed(() => auth.OpenWebDemo(true)));
    }

    [Fact]
    public void TrialLoadsTheFirstLevelWithoutActivating() {
        StartScene().LoadGameTrial();
        Assert.Equal("Level_1", SceneManager.GetActiveScene().name);
        // The trial writes no save.
        Assert.False(File.Exists(savePath));
    }

    [Fact]
    public void EscapeAndQuitGameQuit() {
        KEGeoSAuthManager auth = StartScene();
        int quits = 0;
        Action quit = () => quits++;
        Application.quitting += quit;
        // Escape is down only in the first of the two frames, since each frame clears the pressed
        // key. The 4 counts every Quit from those frames together with QuitGame. The handler is
        // removed afterwards so later tests don't add to the count.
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
        GameLevelManager levels = GameObject.Find("Managers").GetComponent<GameLevelManager>();
        levels.LoadScene("Level_2");
        Assert.Equal("Level_2", SceneManager.GetActiveScene().name);
        // Objects held by reference stay readable after the stub's LoadScene has dropped them from
        // the scene.
        Assert.True(levels.loaderPanel.gameObject.activeSelf);
    }

    [Fact]
    public void LoaderBarFillsAndWraps() {
        StartScene();
        // With StartScene's frame, this makes 50 frames, at which point the fill reads exactly 1.
        // The 51st frame wraps it to 0.
        for (int i = 1; i < 50; i++) {
            Engine.Frame();
        }
        Assert.EndsWith(" fill=1", ActivationScene.State());
        Engine.Frame();
        Assert.EndsWith(" fill=0", ActivationScene.State());
    }

    [Fact]
    public void SaveRoundTripsAndACutOffSaveReadsAsNull() {
        // A null playerEmail has to come back as null. Cutting off the last byte makes ReadFrom
        // return null rather than throw.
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
        // The decrypted line must equal the input and the encrypted one must differ from it.
        Assert.Contains("Decrypted String ;String to be encripted", printed);
        Assert.DoesNotContain("Encrypted String ;String to be encripted", printed);
        Assert.Equal("device-1@games.example", BulaBula.FichuaFichua(FichaFicha.Kisakisa("device-1@games.example")));
        // "isAuth" is not valid Base64 (six characters), and null fails to convert too; BulaBula
        // catches both and returns "".
        Assert.Equal("", BulaBula.FichuaFichua("isAuth"));
        Assert.Equal("", BulaBula.FichuaFichua(null));
    }
}
