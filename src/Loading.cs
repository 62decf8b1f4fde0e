/*
 * Animates a looping fill bar: each frame raises the amount by speed per second until it reaches
 * 100, then wraps to zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class Loading : MonoBehaviour {
    public Transform LoadingBar;
    [SerializeField] private float CurrentAmount;
    [SerializeField] private float speed;
    void Update() {
        if (CurrentAmount < 100) {
            CurrentAmount += speed * Time.deltaTime;
        }
        else {
            CurrentAmount = 0f;
        }
        LoadingBar.GetComponent<Image>().fillAmount = CurrentAmount / 100;
    }
}
