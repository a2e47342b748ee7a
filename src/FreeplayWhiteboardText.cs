/*
 * Shows a formatted progress summary on a whiteboard: cassettes found out of the full list, two
 * high scores, Jerry's state and the years in Troy. The text the TextMeshPro starts with is kept
 * as the format template. Values are read from the saved game state on enable and after every
 * save. TapePlayed and JerryUpdate record progress, save it and redraw the text.
 */
using System;
using System.Collections.Generic;
using LanlaLin;
using TMPro;
using UnityEngine;

public class FreeplayWhiteboardText : MonoBehaviour
{
    private void Awake()
    {
        // Captured before any redraw overwrites the text, so the authored text must hold
        // placeholders {0} to {4}.
        this.formatString = this.statusText.text;
    }

    private void Start()
    {
        this.StringToFoundCassetteList(GlobalStorage.Instance.GameStateData.CassettesFound);
    }

    private void OnEnable()
    {
        this.UpdateGameData();
        // Later saves refresh the board while it is enabled.
        GameStateController.OnGameSaved += this.OnGameSaved;
    }

    private void OnDisable()
    {
        GameStateController.OnGameSaved -= this.OnGameSaved;
    }

    private void OnGameSaved()
    {
        this.UpdateGameData();
    }

    private void UpdateGameData()
    {
        this.shootoutHighScore = GlobalStorage.Instance.GameStateData.ShootoutHighScore;
        this.batteryHighScore = GlobalStorage.Instance.GameStateData.MicroverseBatteryHighScore;
        this.troyAge = GlobalStorage.Instance.GameStateData.YearsInTroy;
        // Casts the stored integer straight to the enum, so 0, 1 and 2 map to notStarted, found
        // and complete.
        this.jerryStatus = (FreeplayWhiteboardText.JerryEnum)GlobalStorage.Instance.GameStateData.JerryState;
        this.StringToFoundCassetteList(GlobalStorage.Instance.GameStateData.CassettesFound);
        this.UpdateStatusText();
    }

    private void StringToFoundCassetteList(string cassetteString)
    {
        if (string.IsNullOrEmpty(cassetteString))
        {
            // A null or empty saved string means nothing has been found yet.
            this.foundCassetteData.Clear();
            return;
        }
        // Names are separated by '|'. A name with no match is skipped, and a repeated name adds its
        // entry twice. Repeats still count toward the found total.
        string[] cassetteNames = cassetteString.Split(new char[]
        {
            '|'
        });
        this.foundCassetteData.Clear();
        for (int i = 0; i < cassetteNames.Length; i++)
        {
            CassetteData item = this.allCassetteData.Find((CassetteData cd) => cd.cassetteName == cassetteNames[i]);
            if (item != null)
            {
                this.foundCassetteData.Add(item);
            }
        }
        this.UpdateStatusText();
    }

    private void UpdateStatusText()
    {
        // notStarted and any unlisted value both show the default text.
        string arg = "Missing";
        switch (this.jerryStatus)
        {
            case FreeplayWhiteboardText.JerryEnum.complete:
                arg = "In trouble";
                break;
            case FreeplayWhiteboardText.JerryEnum.found:
                arg = "Creamed up";
                break;
        }
        // Ages of 100000000 or more show "Timeless". For example, 99999999 still shows its digits.
        string arg2 = (this.troyAge >= 100000000) ? "Timeless" : this.troyAge.ToString();
        // The first argument reads like "3 of 10", with found cassettes against the full list.
        this.statusText.text = string.Format(this.formatString, new object[]
        {
            this.foundCassetteData.Count + " of " + this.allCassetteData.Count,
            this.shootoutHighScore,
            this.batteryHighScore,
            arg,
            arg2
        });
    }

    public void TapePlayed(CassetteData cassetteData)
    {
        // Only cassettes from the full list count, and each of them only once. A tape that has
        // already been found is not saved again.
        if (!this.foundCassetteData.Contains(cassetteData) && this.allCassetteData.Contains(cassetteData))
        {
            this.foundCassetteData.Add(cassetteData);
            GlobalStorage.Instance.GameStateData.SetCassettesFound(this.foundCassetteData);
            GameStateController.SaveState();
            AnalyticsManager.CustomEvent("Casette", "Cassette Data", new string[]
            {
                cassetteData.cassetteName
            });
            // The achievement fires on the play that brings the found count up to the full list's
            // count.
            if (this.foundCassetteData.Count >= this.allCassetteData.Count)
            {
                AchievementManager.CompleteAchievement(7);
            }
        }
        // Redraws even when nothing changed.
        this.UpdateStatusText();
    }

    public void JerryUpdate(FreeplayWhiteboardText.JerryEnum status)
    {
        // State only moves forward, notStarted to found to complete. An equal or lower status is
        // ignored, and jumping from notStarted straight to complete is allowed.
        if (this.jerryStatus == status || status <= this.jerryStatus)
        {
            return;
        }
        this.jerryStatus = status;
        GlobalStorage.Instance.GameStateData.SetJerryState(status);
        if (this.jerryStatus == FreeplayWhiteboardText.JerryEnum.found)
        {
            AnalyticsManager.CustomEvent("Jerry", "Jerry Found", new string[0]);
        }
        else if (this.jerryStatus == FreeplayWhiteboardText.JerryEnum.complete)
        {
            AnalyticsManager.CustomEvent("Jerry", "Beth Found", new string[0]);
        }
        GameStateController.SaveState();
        this.UpdateStatusText();
    }

    private const string JERRY_NOT_FOUND = "Missing";

    private const string JERRY_FOUND = "Creamed up";

    private const string JERRY_COMPLETE = "In trouble";

    [SerializeField]
    private List<CassetteData> allCassetteData;

    [SerializeField]
    private TextMeshPro statusText;

    private List<CassetteData> foundCassetteData = new List<CassetteData>();

    private int shootoutHighScore;

    private int batteryHighScore;

    private int troyAge;

    private FreeplayWhiteboardText.JerryEnum jerryStatus;

    private string formatString;

    public enum JerryEnum
    {
        notStarted,
        found,
        complete
    }
}
