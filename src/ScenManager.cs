using UnityEngine;

public class ScenManager : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Escape, also the Android back key, quits the app from this scene.
        if(Input.GetKeyDown(KeyCode.Escape)){
            Application.Quit();
        }
    }
}
