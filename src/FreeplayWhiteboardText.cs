using System;
using System.Collections.Generic;
using LanlaLin;
using TMPro;
using UnityEngine;

// Token: 0x020002EE RID: 750
public class FreeplayWhiteboardText : MonoBehaviour
{
    // Token: 0x060017EA RID: 6122 RVA: 0x000A43C0 File Offset: 0x000A27C0
    private void Awake()
    {
        // The text authored on the TextMeshPro is kept as the format string, before anything
        // overwrites it. Its placeholders are: {0} found count "n of m", {1} shootout high score,
        // {2} battery high score, {3} Jerry status, {4} Troy age.
        this.formatString = this.statusText.text;
    }

    // Token: 0x060017EB RID: 6123 RVA: 0x000054F9 File Offset: 0x000036F9
    private void Start()
    {
        this.StringToFoundCassetteList(GlobalStorage.Instance.GameStateData.CassettesFound);
    }

    // Token: 0x060017EC RID: 6124 RVA: 0x00005511 File Offset: 0x00003711
    private void OnEnable()
    {
        this.UpdateGameData();
        // The board refreshes after every save. The handler is removed in OnDisable.
        GameStateController.OnGameSaved += this.OnGameSaved;
    }

    // Token: 0x060017ED RID: 6125 RVA: 0x0000552A File Offset: 0x0000372A
    private void OnDisable()
    {
        GameStateController.OnGameSaved -= this.OnGameSaved;
    }

    // Token: 0x060017EE RID: 6126 RVA: 0x0000553D File Offset: 0x0000373D
    private void OnGameSaved()
    {
        this.UpdateGameData();
    }

    // Token: 0x060017EF RID: 6127 RVA: 0x000A43D4 File Offset: 0x000A27D4
    private void UpdateGameData()
    {
        this.shootoutHighScore = GlobalStorage.Instance.GameStateData.ShootoutHighScore;
        this.batteryHighScore = GlobalStorage.Instance.GameStateData.MicroverseBatteryHighScore;
        this.troyAge = GlobalStorage.Instance.GameStateData.YearsInTroy;
        this.jerryStatus = (FreeplayWhiteboardText.JerryEnum)GlobalStorage.Instance.GameStateData.JerryState;
        this.StringToFoundCassetteList(GlobalStorage.Instance.GameStateData.CassettesFound);
        this.UpdateStatusText();
    }

    // Token: 0x060017F0 RID: 6128 RVA: 0x000A4444 File Offset: 0x000A2844
    private void StringToFoundCassetteList(string cassetteString)
    {
        // A null or empty string means no cassettes have been found.
        if (string.IsNullOrEmpty(cassetteString))
        {
            this.foundCassetteData.Clear();
            return;
        }
        // Names are separated by '|'. A name with no match is skipped, and a repeated name adds its
        // entry twice. Repeats still count toward the found total.
        string[] array = cassetteString.Split(new char[]
        {
            '|'
        });
        this.foundCassetteData.Clear();
        for (int i = 0; i < array.Length; i++)
        {
            // Find runs immediately, so the lambda reads the current value of i.
            CassetteData item = this.allCassetteData.Find((CassetteData cd) => cd.cassetteName == array[i]);
            if (item != null)
            {
                this.foundCassetteData.Add(item);
            }
        }
        this.UpdateStatusText();
    }

    // Token: 0x060017F1 RID: 6129 RVA: 0x000A44C8 File Offset: 0x000A28C8
    private void UpdateStatusText()
    {
        // "Missing" covers notStarted and any value outside the enum.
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
        // An age of 100000000 or more shows as "Timeless". 99999999 shows as the number itself.
        string arg2 = (this.troyAge >= 100000000) ? "Timeless" : this.troyAge.ToString();
        this.statusText.text = string.Format(this.formatString, new object[]
        {
            this.foundCassetteData.Count + " of " + this.allCassetteData.Count,
            this.shootoutHighScore,
            this.batteryHighScore,
            arg,
            arg2
        });
    }

    // Token: 0x060017F2 RID: 6130 RVA: 0x000A45BC File Offset: 0x000A29BC
    public void TapePlayed(CassetteData cassetteData)
    {
        // Only cassettes that are listed in allCassetteData and not yet found are recorded. Each
        // one is saved at once. Achievement 7 fires when the found count reaches the total. The
        // text is refreshed even when nothing changes.
        if (!this.foundCassetteData.Contains(cassetteData) && this.allCassetteData.Contains(cassetteData))
        {
            this.foundCassetteData.Add(cassetteData);
            GlobalStorage.Instance.GameStateData.SetCassettesFound(this.foundCassetteData);
            GameStateController.SaveState();
            AnalyticsManager.CustomEvent("Casette", "Cassette Data", new string[]
            {
                cassetteData.cassetteName
            });
            if (this.foundCassetteData.Count >= this.allCassetteData.Count)
            {
                AchievementManager.CompleteAchievement(7);
            }
        }
        this.UpdateStatusText();
    }

    // Token: 0x060017F3 RID: 6131 RVA: 0x000A463C File Offset: 0x000A2A3C
    public void JerryUpdate(FreeplayWhiteboardText.JerryEnum status)
    {
        // The status only moves forward: notStarted → found → complete. An equal or lower value is
        // ignored.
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

    // Token: 0x0400166A RID: 5738
    private const string JERRY_NOT_FOUND = "Missing";

    // Token: 0x0400166B RID: 5739
    private const string JERRY_FOUND = "Creamed up";

    // Token: 0x0400166C RID: 5740
    private const string JERRY_COMPLETE = "In trouble";

    // Token: 0x0400166D RID: 5741
    [SerializeField]
    private List<CassetteData> allCassetteData;

    // Token: 0x0400166E RID: 5742
    [SerializeField]
    private TextMeshPro statusText;

    // Token: 0x0400166F RID: 5743
    private List<CassetteData> foundCassetteData = new List<CassetteData>();

    // Token: 0x04001670 RID: 5744
    private int shootoutHighScore;

    // Token: 0x04001671 RID: 5745
    private int batteryHighScore;

    // Token: 0x04001672 RID: 5746
    private int troyAge;

    // Token: 0x04001673 RID: 5747
    private FreeplayWhiteboardText.JerryEnum jerryStatus;

    // Token: 0x04001674 RID: 5748
    private string formatString;

    // Token: 0x020002EF RID: 751
    public enum JerryEnum
    {
        // Token: 0x04001678 RID: 5752
        notStarted,
        // Token: 0x04001679 RID: 5753
        found,
        // Token: 0x0400167A RID: 5754
        complete
    }
}
