using UnityEngine;
using UnityEngine.SceneManagement;

public class GameLevelManager : MonoBehaviour {
    // Start is called before the first frame update
    public Transform mPesaInfoPanel;
    public Transform mPesaAuthMenu;
    public Transform ResponsePanel;
    public Transform GameStartMenu;
    public Transform GameLevel;
    public Transform loaderPanel;
    void Start() {
    }

    // Update is called once per frame
    void Update() {
        // Escape is also the Android back key, so back exits the whole app.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        }
    }
    /// <summary>
    /// The loader is shown before the scene load so it covers the wait.
    /// </summary>
    public void LoadScene(string name) {
        loaderPanel.gameObject.SetActive(true);
        SceneManager.LoadScene(name);
    }
}
