/*
 * Drives a battery gauge's height and glow colours from a charge fraction between 0 and 1, or,
 * when marked infinite, counts points on a text display instead. SetChargeAmount clamps the
 * request and either applies it at once or starts a coroutine that raises the shown level in small
 * steps each frame. SetChargePercentage alone writes the gauge scale and colours, and plays the
 * charged loop sound the first time the level is exactly full. In infinite mode both charge paths
 * return early, and the counter updates its text, sends an analytics event and saves each new high
 * score.
 */
using System.Collections;
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using TMPro;
using UnityEngine;

public class MicroverseBatteryController : MonoBehaviour
{
    /// <summary>
    /// Count the infinite counter must reach, while also setting a new high score, to complete the
    /// achievement.
    /// </summary>
    private const int ACHIEVEMENT_CHARGE_LEVEL = 900;
    [SerializeField]
    private Transform gaugeTransform = null;
    [SerializeField]
    private float minScale = 0, maxScale = 0;
    [Range(0,1)]
    [SerializeField]
    private float initialCharge = 0;
    [SerializeField] private MeshRenderer gaugeMesh = null;

    [SerializeField] private MeshRenderer batteryMesh = null;

    [SerializeField]
    private AudioSourceHelper loopChargedAudioSourceHelper = null;

    /// <summary>
    /// Level the gauge currently shows; SetChargeAsync raises it frame by frame.
    /// </summary>
    private float currentChargePercentage;
    /// <summary>
    /// Level an animation is heading for; CurrentChargePercentage reports this rather than the
    /// shown level.
    /// </summary>
    private float targetCharge;
    private Coroutine chargeCoroutine;

    public bool IsInfiniteBattery => isInfiniteBattery;

    [SerializeField] private bool isInfiniteBattery = false;

    public int InfiniteBatteryCounter => infiniteBatteryCounter;

    [Tooltip("Not Required. Only Supply if you want battery to be infinite and not fill with power")]
    [SerializeField] private TextMeshPro infiniteBatteryScoreTextMesh = null;

    private int infiniteBatteryCounter;

    public float CurrentChargePercentage => targetCharge;

    private bool batteryCharged;

    private Color yellowOrange = new Color(1, 0.75f, 0);
    private Color limeGreen = new Color(0.35f, 1, 0);

    // Use this for initialization
    void Start ()
    {
        if (!isInfiniteBattery)
        {
            // Material slot 1 of the battery mesh is tinted with the gauge, while its first
            // material stays black until the charge reaches exactly 1 and turns white.
            gaugeMesh.material.SetColor("_EmissionColor", Color.red);
            batteryMesh.materials[1].SetColor("_EmissionColor", Color.red);
            batteryMesh.material.SetColor("_EmissionColor", Color.black);
        }
        
        SetChargePercentage(initialCharge);
        targetCharge = initialCharge;
    }


    [ContextMenu("Charge")]
    void Autocharge()
    {
        targetCharge = 1;
    }

    public void AddToInifinteBatteryCounter()
    {
        if (isInfiniteBattery)
        {
            infiniteBatteryCounter++;
            // D4 pads to four digits, so a count of 7 shows as 0007.
            infiniteBatteryScoreTextMesh.text = string.Format("{0:D4}", infiniteBatteryCounter);

            AnalyticsManager.CustomEvent("Battery", "Score", infiniteBatteryCounter);

            // Saving and the achievement check happen only when the stored high score is beaten,
            // so reaching 900 needs a new record at or above it.
            if(infiniteBatteryCounter > GlobalStorage.Instance.GameStateData.MicroverseBatteryHighScore)
            {
                GlobalStorage.Instance.GameStateData.SetMicroverseBatteryHighScore(infiniteBatteryCounter);
                if(infiniteBatteryCounter >= ACHIEVEMENT_CHARGE_LEVEL)
                {
                    AchievementManager.CompleteAchievement(AchievementManager.Achievement.MONTY_SPACE_WHEELS);
                }
                GameStateController.SaveState();
            }
        }
    }

    public void ResetInfiniteBatteryCounter()
    {
        if (isInfiniteBattery)
        {
            infiniteBatteryCounter = 0;
            infiniteBatteryScoreTextMesh.text = string.Format("{0:D4}", infiniteBatteryCounter);
        }
    }

    public void SetChargeAmount(float targetPercent, bool immediate = false)
    {
        // Clamped first, so 1.5 becomes 1 and -0.2 becomes 0.
        targetPercent = Mathf.Clamp(targetPercent, 0, 1);

        if (isInfiniteBattery)
        {
            return;
        }

        // Stopping a running animation keeps two coroutines from stepping the gauge at once; the
        // newest request wins.
        if (chargeCoroutine != null)
        {
            StopCoroutine(chargeCoroutine);
            chargeCoroutine = null;
        }

        if (immediate)
        {
            SetChargePercentage(targetPercent);
        }
        else
        {
            chargeCoroutine = StartCoroutine(SetChargeAsync(targetPercent));
        }        
    }

    IEnumerator SetChargeAsync(float targetPercent)
    {
        targetCharge = targetPercent;

        // Steps of 0.008 per frame: from 0 to 0.5 takes 63 frames, ending at 0.504. A target below
        // the current level skips the loop and jumps straight down.
        while (currentChargePercentage < targetCharge)
        {
            SetChargePercentage(currentChargePercentage + 0.008f);
            yield return null;
        }

        // Snapping to the exact target corrects the overshoot and lets a full charge hit exactly
        // 1, which the stepped sum would not, so the full-charge branch can fire.
        SetChargePercentage(targetPercent);

        yield return null;
    }

    private void SetChargePercentage(float percent)
    {
        if (isInfiniteBattery)
        {
            return;
        }

        currentChargePercentage = percent;
        gaugeTransform.localScale = new Vector3(1, Mathf.Lerp(minScale, maxScale, percent), 1);

        // Below 0.99 the glow blends red toward yellow-orange, so 0.5 gives about (1, 0.375, 0);
        // from 0.99 up it is lime green.
        if (percent < 0.99f)
        {
            gaugeMesh.material.SetColor("_EmissionColor", Color.Lerp(Color.red, yellowOrange, percent));
            batteryMesh.materials[1].SetColor("_EmissionColor", Color.Lerp(Color.red, yellowOrange, percent));
        }
        else
        {
            gaugeMesh.material.SetColor("_EmissionColor", limeGreen);
            batteryMesh.materials[1].SetColor("_EmissionColor", limeGreen);
        }
        
        if (percent == 1f)
        {
            batteryMesh.material.SetColor("_EmissionColor", Color.white);

            // The flag is never cleared here, so the loop sound starts once per battery instance.
            if (!batteryCharged)
            {
                batteryCharged = true;
                loopChargedAudioSourceHelper.Play();
            }
        }
    }
}
