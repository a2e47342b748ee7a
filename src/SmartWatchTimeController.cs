/*
 * Shows a random four-digit number on a TextMeshPro text, drawing one when enabled and a new one
 * after each minute of frame time.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class SmartWatchTimeController : MonoBehaviour {
    [SerializeField] private TextMeshPro text;
    private float currentTime;

    private void OnEnable() {
        StartCoroutine(ClockTick());
        RandomizeCharacters();
    }

    private IEnumerator ClockTick() {
        while (enabled) {
            // Dividing by 60 counts minutes, so reaching 1 means about sixty seconds.
            currentTime += Time.deltaTime / 60;
            yield return null;
            if (currentTime >= 1) {
                RandomizeCharacters();
                currentTime = 0;
            }
        }
    }

    private void RandomizeCharacters() {
        string randChar = string.Empty;
        for (int i = 0; i < 4; i++) {
            // The integer Range excludes 10, so each digit is 0 to 9 and leading zeros stay, as in
            // "0427".
            randChar += Random.Range(0, 10).ToString();
        }

        text.text = randChar;
    }
}
