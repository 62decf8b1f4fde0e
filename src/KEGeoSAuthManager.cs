/*
 * Gates the game behind a one-time activation. On start it reads a saved record from the
 * persistent data folder and loads the main scene only if the decoded auth flag equals "isAuth"
 * and the decoded device id matches this device; otherwise it shows the deactivated start menu.
 * Button handlers swap which panels are active as the player moves between payment method, info,
 * auth and response screens. The two coroutines post a registration form built from input fields
 * and device details, and on HTTP 200 write an encoded record to that same file before loading the
 * main scene, so the next start skips activation.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class KEGeoSAuthManager : MonoBehaviour {
    public Transform ActivateGameMethod;
    public Transform cardInfoPanel;
    public Transform mPesaInfoPanel;
    public Transform cardAuthMenu;
    public Transform mPesaAuthMenu;
    public Transform ResponsePanel;
    public Transform ResponsePanelCard;
    public Transform GameStartMenuActivated;
    public Transform GameStartMenuDeactivated;
    public Transform GameLevel;
    public Transform GameHelpPanel;
    public Transform loaderPanel;
    public Transform GameOptionsMenu;
    public Transform PaymentWallPanel;
    public Transform PWResponsePanel;
    public Transform PWDonePanel;
    /// <summary>
    /// Set to the device identifier by either coroutine and sent as device ID, password and confirm
    /// password.
    /// </summary>
    string dvcId;
    /// <summary>
    /// From the email input on the mobile money path, built from the device id on the card path;
    /// encoded into the saved record.
    /// </summary>
    string CustomerEmail;
    /// <summary>
    /// Scene name loaded by LoadGameTrial; it must be in the build settings or the load fails.
    /// </summary>
    public string StartGameLevel = "Level_1";
    public string CustomeRegUrl = "https://games.example/api/Player/Register";
    public string ChargeUrl = "https://games.example/cardpayments/ipay?appid=4";
    public string AppId = "1";
    public string PTNCode;
    public string PlayerLocation;
    public string AFFCode;
    /// <summary>
    /// Three cases lead to the deactivated menu: no save file, a record that is unreadable or not
    /// authorised, or one saved on another device.
    /// </summary>
    void Start() {
        Sprite closePadlock = Resources.Load<Sprite>("Material/Lock-Unlock");
        Sprite openPadlock = Resources.Load<Sprite>("Material/Lock-Icon");
        // Same path the coroutines write and Sisiaki uses; all must agree for activation to
        // persist.
        string filePath = Application.persistentDataPath + "/sisiaki.kegeos";
        if (File.Exists(filePath)) {
            FileStream fileStream = new FileStream(filePath, FileMode.Open);
            // ReadFrom returns null on a truncated or corrupt file, and the null check below sends
            // that to the deactivated panel; the stream is closed before any scene load.
            Nafaka nafaka = Nafaka.ReadFrom(fileStream);
            fileStream.Close();
            // The stored flag is encoded and counts only when decoding gives exactly "isAuth", the
            // text the coroutines encode on success.
            if (nafaka != null && BulaBula.FichuaFichua(nafaka.isAuth).Equals("isAuth")) {
                // Ties activation to this device: a save file copied from elsewhere decodes to
                // another identifier and fails.
                if (BulaBula.FichuaFichua(nafaka.dvID).Equals(SystemInfo.deviceUniqueIdentifier)) {
                    SceneManager.LoadScene("MainScene", LoadSceneMode.Single);
                }
                else {
                    LoadDeactivateGamePanel();
                }
            }
            else {
                LoadDeactivateGamePanel();
            }
        }
        else {
            LoadDeactivateGamePanel();
        }
    }

    // Update is called once per frame
    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        }
    }
    public void LoadGameLevelPanel() {
        SceneManager.LoadScene("MainScene", LoadSceneMode.Single);

    }
    public void LoadGameTrial() {
        SceneManager.LoadScene(StartGameLevel, LoadSceneMode.Single);
    }
    /// <summary>
    /// Fallback for every failed check in Start: hides the loader and shows the unactivated start
    /// menu.
    /// </summary>
    public void LoadDeactivateGamePanel() {
        loaderPanel.gameObject.SetActive(false);
        GameStartMenuDeactivated.gameObject.SetActive(true);

    }
    public void LoadActivateGamePanel() {
        GameStartMenuDeactivated.gameObject.SetActive(false);
        cardInfoPanel.gameObject.SetActive(true);

    }
    public void CloseActivateGamePanel() {
        cardInfoPanel.gameObject.SetActive(false);
        GameStartMenuDeactivated.gameObject.SetActive(true);
    }
    public void QuitGame() {
        Application.Quit();
    }
    /// <summary>
    /// Returns from a mobile money response to its auth form so the player can try again.
    /// </summary>
    public void responseBackButton() {
        mPesaAuthMenu.gameObject.SetActive(true);
        ResponsePanel.gameObject.SetActive(false);
    }
    public void responseCardBackButton() {
        cardAuthMenu.gameObject.SetActive(true);
        ResponsePanelCard.gameObject.SetActive(false);
    }
    //Open Menu
    public void OpenCardInfoPnlMenu( bool clicked) {
        // The clicked argument is ignored; the card info panel always opens.
        cardInfoPanel.gameObject.SetActive(true);
        ActivateGameMethod.gameObject.SetActive(false);
    }
    public void CloseCardInfoPnlMenu() {
        cardInfoPanel.gameObject.SetActive(false);
        ActivateGameMethod.gameObject.SetActive(true);
    }
    public void OpenMpesaInfoPnlMenu(bool clicked) {
        // Both branches hide the method selector; clicked only decides whether the info panel
        // shows.
        if(clicked){
            mPesaInfoPanel.gameObject.SetActive(clicked);
            ActivateGameMethod.gameObject.SetActive(false);
        }
        else{
            mPesaInfoPanel.gameObject.SetActive(clicked);
            ActivateGameMethod.gameObject.SetActive(false);
        }
    }
    public void CloseMpesaInfoPnlMenu() {
        ActivateGameMethod.gameObject.SetActive(true);
        mPesaInfoPanel.gameObject.SetActive(false);
    }
    public void OpenCardAuthMenu(bool clicked) {
        // clicked sets direction: true moves from the card info panel to the auth form, false
        // moves back.
        if(clicked){
            cardAuthMenu.gameObject.SetActive(clicked);
            cardInfoPanel.gameObject.SetActive(false);
        }
        else{
            cardAuthMenu.gameObject.SetActive(clicked);
            cardInfoPanel.gameObject.SetActive(true);
        }
    }
    public void OpenAuthMenu(bool clicked) {
        if(clicked){
            mPesaAuthMenu.gameObject.SetActive(clicked);
            mPesaInfoPanel.gameObject.SetActive(false);
        }
        else{
            mPesaAuthMenu.gameObject.SetActive(clicked);
            mPesaInfoPanel.gameObject.SetActive(true);
        }
    }
    public void CloseCardAuthMenu() {
        cardAuthMenu.gameObject.SetActive(false);
        cardInfoPanel.gameObject.SetActive(true);
    }

    public void OnClosePWResponsePanel() {
        PWResponsePanel.gameObject.SetActive(false);
    }
    
    public void OnClosePWDonePanel() {
        PaymentWallPanel.gameObject.SetActive(false);
        PWDonePanel.gameObject.SetActive(false);
        GameStartMenuActivated.gameObject.SetActive(true);
    }

    public void CloseMpesaAuthMenu() {
        mPesaAuthMenu.gameObject.SetActive(false);
        mPesaInfoPanel.gameObject.SetActive(true);
    }
    public void OpenWebPay(bool clicked) {
        // The clicked argument is unused; payment happens in the external browser at ChargeUrl.
        Application.OpenURL(ChargeUrl);
    }
    public void OpenWebDemo(bool clicked) {
        Application.OpenURL("https://www.youtube.com/watch?v=CshMWwvOwXU&");
    }
    public void OpenGameStartMenu(bool clicked) {
        // true shows the activated start menu in place of the mobile money auth form; false
        // restores the form.
        if (clicked) {
            GameStartMenuActivated.gameObject.SetActive(clicked);
            mPesaAuthMenu.gameObject.SetActive(false);
        }
        else {
            GameStartMenuActivated.gameObject.SetActive(clicked);
            mPesaAuthMenu.gameObject.SetActive(true);
        }
    }
    public void OpenGameOptionsMenu (bool clicked) {
         if(clicked){
            GameOptionsMenu.gameObject.SetActive(clicked);
            GameStartMenuActivated.gameObject.SetActive(false);
         }
         else{
            GameOptionsMenu.gameObject.SetActive(clicked);
            GameStartMenuActivated.gameObject.SetActive(true);
         }
    }
    public void AuthorizeCustomer() {
        // Started as a coroutine because the request completes over several frames.
        StartCoroutine(AuthorizeMe());
    }
    public void AuthorizeCardCustomer() {
        StartCoroutine(CardAuthorizeMe());
    }
    
    /// <summary>
    /// Encodes a sample string, decodes the result and logs both, showing whether decoding reverses
    /// encoding.
    /// </summary>
    public void TestEncrDecryPtion() {
        string yekulevo = "String to be encripted";
        string imefichuliwa = FichaFicha.Kisakisa(yekulevo);
        string imesethiwachini = BulaBula.FichuaFichua(imefichuliwa);
        Debug.Log("Encrypted String ;"+imefichuliwa);
        Debug.Log("Decrypted String ;"+imesethiwachini);
    }
    IEnumerator AuthorizeMe() {
        // Inputs are looked up by object name; GameObject.Find skips inactive objects and returns
        // null, so GetComponent would then throw.
        GameObject InputFCnfmCode = GameObject.Find("InputFieldCnfmCode");
        InputField InputFCnfmCodeField = InputFCnfmCode.GetComponent<InputField>();
        GameObject InputEmail = GameObject.Find("InputFieldEmail");
        InputField InputEmailField = InputEmail.GetComponent<InputField>();
        CustomerEmail = InputEmailField.text;
        // Indexed by Month minus one because DateTime.Month runs 1 to 12; in March Month is 3,
        // giving index 2, "March".
        string[] months_names = new string[] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
        int thisMonth = System.DateTime.Now.Month;
        string yr = System.DateTime.Now.Year.ToString();
        //Device info
        dvcId = SystemInfo.deviceUniqueIdentifier;
        string dvcTyp = SystemInfo.deviceType.ToString();
        string dvcModel = SystemInfo.deviceModel;
        string dvcMemory = SystemInfo.systemMemorySize.ToString();
        string dvcOsVr = SystemInfo.operatingSystem;
        string dvcIsAcc = SystemInfo.supportsAccelerometer.ToString();
        string dt = System.DateTime.Now.ToString();
        // Create a form object for sending data to the server
        WWWForm form = new WWWForm();
        form.AddField("FirstName", "Sam");
        form.AddField("LastName","Tester");
        // Spaces are removed and letters upper-cased, so " ab 12c " is sent as "AB12C".
        form.AddField("ConfirmationCode",InputFCnfmCodeField.text.Replace(" ", string.Empty).ToUpper());
        form.AddField("AppId", AppId);
        form.AddField("deviceID", dvcId);
        form.AddField("PTNCode", PTNCode);
        form.AddField("AFFCode","AFF001");
        form.AddField("Email",CustomerEmail);
        form.AddField("Password",dvcId);
        form.AddField("ConfirmPassword",dvcId);
        form.AddField("PhoneNumber","0700000000");
        form.AddField("theMonth",months_names[thisMonth-1]);
        form.AddField("theYear",yr);
        form.AddField("ConfirmationDatenTime",dt);
        form.AddField("ConfirmationStatus","true");
        form.AddField("LastPlayed", dt);
        form.AddField("PlayerLocation", PlayerLocation);
        form.AddField("DeviceType", dvcTyp);
        form.AddField("DeviceModel", dvcModel);
        form.AddField("DeviceMemory", dvcMemory);
        form.AddField("DeviceOSnVer", dvcOsVr);
        form.AddField("IsAcclmtr", dvcIsAcc);
        // The int overload sends the value as decimal text, here "10".
        form.AddField("PlayerHighestScore", 10);
        // For payment Information
        form.AddField("PaymentType", "MobileMoney");
        // The form is hidden behind the loader before sending, so it can't be submitted again
        // while waiting.
        mPesaAuthMenu.gameObject.SetActive(false);
        loaderPanel.gameObject.SetActive(true);
        UnityWebRequest www = UnityWebRequest.Post(CustomeRegUrl, form);
        // Suspends the coroutine until the request finishes; frames keep running so the loader
        // keeps animating.
        yield return www.SendWebRequest();
        // isNetworkError covers only transport failures; HTTP error statuses reach the
        // responseCode check below.
        if (www.isNetworkError) {
            loaderPanel.gameObject.SetActive(false);
            ResponsePanel.gameObject.SetActive(true);
            // Looked up after the panel is shown, since Find only sees active objects.
            Text serverResTextUI = GameObject.Find("serveResponseMsg").GetComponent<Text>();
            serverResTextUI.text = www.error +" Check your internet connections or Server is down!!";
        }
        else {
            // Only 200 counts as success; any other status, even another 2xx, shows the server's
            // response body.
            if (www.responseCode == 200) {
            // FileMode.Create truncates an existing file, so a new activation replaces the old
            // record.
            FileStream fileStream = new FileStream(Application.persistentDataPath + "/sisiaki.kegeos", FileMode.Create);

            Nafaka nafaka = new Nafaka();
            // Values are encoded before saving; Start decodes dvID and isAuth and compares them to
            // this device and "isAuth".
            nafaka.dvID = FichaFicha.Kisakisa(dvcId);
            nafaka.playerEmail = FichaFicha.Kisakisa(CustomerEmail);
            nafaka.isAuth = FichaFicha.Kisakisa("isAuth");
            nafaka.gameLevel = 1;

            nafaka.WriteTo(fileStream);
            fileStream.Close();

            loaderPanel.gameObject.SetActive(false);
            // Loaded only after the file is closed, so the record is on disk before the scene
            // changes.
            SceneManager.LoadScene("MainScene", LoadSceneMode.Single);
            }
            else{
                loaderPanel.gameObject.SetActive(false);
                ResponsePanel.gameObject.SetActive(true);
                Text serverResTextUI = GameObject.Find("serveResponseMsg").GetComponent<Text>();
                Debug.Log(serverResTextUI.text = www.downloadHandler.text);
            }
        }
    }

    /// <summary>
    /// Card activation: same form, save file and scene change as AuthorizeMe, differing in the
    /// panels used, the email and the payment type.
    /// </summary>
    IEnumerator CardAuthorizeMe() {
        // All three inputs must be found and active; a missing one throws before any request is
        // sent.
        GameObject InputPN = GameObject.Find("InputFieldPlayerName");
        InputField InputPNField = InputPN.GetComponent<InputField>();
        GameObject InputFCnfmCode = GameObject.Find("InputFieldCnfmCode");
        InputField InputFCnfmCodeField = InputFCnfmCode.GetComponent<InputField>();
        GameObject InputAffCode = GameObject.Find("InputFieldAffCode");
        InputField InputAffCodeField = InputAffCode.GetComponent<InputField>();

        string[] months_names = new string[] { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
        int thisMonth = System.DateTime.Now.Month;
        string yr = System.DateTime.Now.Year.ToString();
        //Device info
        dvcId = SystemInfo.deviceUniqueIdentifier;
        string dvcTyp = SystemInfo.deviceType.ToString();
        string dvcModel = SystemInfo.deviceModel;
        string dvcMemory = SystemInfo.systemMemorySize.ToString();
        string dvcOsVr = SystemInfo.operatingSystem;
        string dvcIsAcc = SystemInfo.supportsAccelerometer.ToString();
        string dt = System.DateTime.Now.ToString();

        // Create a form object for sending data to the server
        WWWForm form = new WWWForm();
        CustomerEmail = dvcId+"@games.example";

        form.AddField("FirstName", "Sam");
        form.AddField("LastName","Tester");
        form.AddField("ConfirmationCode",InputFCnfmCodeField.text.Replace(" ", string.Empty).ToUpper());
        form.AddField("AppId", AppId);
        form.AddField("deviceID", dvcId);
        form.AddField("PTNCode", PTNCode);
        form.AddField("AFFCode","AFF001");
        form.AddField("Email",CustomerEmail);
        form.AddField("Password",dvcId);
        form.AddField("ConfirmPassword",dvcId);
        form.AddField("PhoneNumber","0700000000");
        form.AddField("theMonth",months_names[thisMonth-1]);
        form.AddField("theYear",yr);
        form.AddField("ConfirmationDatenTime",dt);
        form.AddField("ConfirmationStatus","true");
        form.AddField("LastPlayed", dt);
        form.AddField("PlayerLocation", PlayerLocation);
        form.AddField("DeviceType", dvcTyp);
        form.AddField("DeviceModel", dvcModel);
        form.AddField("DeviceMemory", dvcMemory);
        form.AddField("DeviceOSnVer", dvcOsVr);
        form.AddField("IsAcclmtr", dvcIsAcc);
        form.AddField("PlayerHighestScore", 10);
        // For payment Information
        form.AddField("PaymentType", "Card");
        cardAuthMenu.gameObject.SetActive(false);
        loaderPanel.gameObject.SetActive(true);
        UnityWebRequest www = UnityWebRequest.Post(CustomeRegUrl, form);
        yield return www.SendWebRequest();

        if (www.isNetworkError) {
            loaderPanel.gameObject.SetActive(false);
            ResponsePanelCard.gameObject.SetActive(true);
            // Same object name as on the mobile money path; found only after ResponsePanelCard is
            // shown, as Find skips inactive objects.
            Text serverResTextUI = GameObject.Find("serveResponseMsg").GetComponent<Text>();
            serverResTextUI.text = www.error +" Check your internet connections or Server is down!!";
        }
        else {
            if (www.responseCode == 200) {
            // Same file and encoding as AuthorizeMe, so Start treats card and mobile money
            // activations alike.
            FileStream fileStream = new FileStream(Application.persistentDataPath + "/sisiaki.kegeos", FileMode.Create);

            Nafaka nafaka = new Nafaka();
            nafaka.dvID = FichaFicha.Kisakisa(dvcId);
            nafaka.playerEmail = FichaFicha.Kisakisa(CustomerEmail);
            nafaka.isAuth = FichaFicha.Kisakisa("isAuth");
            nafaka.gameLevel = 1;

            nafaka.WriteTo(fileStream);
            fileStream.Close();
            loaderPanel.gameObject.SetActive(false);
            SceneManager.LoadScene("MainScene", LoadSceneMode.Single);
            }
            else{
                loaderPanel.gameObject.SetActive(false);
                ResponsePanelCard.gameObject.SetActive(true);
                Text serverResTextUI = GameObject.Find("serveResponseMsg").GetComponent<Text>();
                Debug.Log(serverResTextUI.text = www.downloadHandler.text);
            }
        }
    }
}
