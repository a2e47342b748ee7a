/*
 * Shows or hides batteries by difficulty tier, with covers over the medium and hard tiers.
 * Unlocking reveals tiers up to the given difficulty, and locking hides tiers from the given
 * difficulty upward. Each brain request completes at once. Tier checks use comparison operators,
 * so they rely on BatteryDifficulty's numeric order.
 */
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_BatteryDispenser : BrainControlledModule
{
    [SerializeField]
    BatteryDifficultyMatch[] batteries;

    [SerializeField]
    GameObject mediumBatteryCover;
    [SerializeField]
    GameObject hardBatteryCover;


    /// <summary>
    /// Unlocks Easy without locking harder batteries, so those keep their inspector state at start.
    /// </summary>
    void Start()
    {
        PerformUnlock(BatteryDifficulty.Easy, false);
    }

    public void UnlockBattery(BrainEffectInstance requestingEffect, BatteryDifficulty unlockBattery)
    {
        PerformUnlock(unlockBattery);
        Complete(requestingEffect);
    }

    /// <summary>
    /// Example: unlocking Medium hides the medium cover, leaves the hard cover alone and shows Easy
    /// and Medium batteries; Hard batteries are hidden only when lockHarderBatteries is true.
    /// Covers are only removed here, never restored.
    /// </summary>
    void PerformUnlock(BatteryDifficulty unlockBattery, bool lockHarderBatteries = true)
    {
        if (unlockBattery >= BatteryDifficulty.Medium)
        {
            mediumBatteryCover.SetActive(false);
        }

        if (unlockBattery == BatteryDifficulty.Hard)
        {
            hardBatteryCover.SetActive(false);
        }

        for (int i = 0; i < batteries.Length; i++)
        {
            if (batteries[i].difficulty <= unlockBattery)
            {
                SetBatteryLockedState(batteries[i], false);
            }
            else if (lockHarderBatteries)
            {
                SetBatteryLockedState(batteries[i], true);
            }
        }
    }

    public void LockBattery(BrainEffectInstance requestingEffect, BatteryDifficulty lockBattery)
    {
        PerformLock(lockBattery);
        Complete(requestingEffect);
    }

    /// <summary>
    /// Example: locking Medium shows both covers, hides Medium and Hard batteries and shows the
    /// rest. Locking Hard shows only the hard cover. A value below Medium shows no cover and hides
    /// every battery at or above it.
    /// </summary>
    void PerformLock(BatteryDifficulty lockBattery)
    {
        if (lockBattery == BatteryDifficulty.Medium)
        {
            mediumBatteryCover.SetActive(true);
        }

        if (lockBattery >= BatteryDifficulty.Medium)
        {
            hardBatteryCover.SetActive(true);
        }

        for (int i = 0; i < batteries.Length; i++)
        {
            if (batteries[i].difficulty >= lockBattery)
            {
                SetBatteryLockedState(batteries[i], true);
            }
            else
            {
                SetBatteryLockedState(batteries[i], false);
            }
        }
    }

    /// <summary>
    /// Locked means the battery's GameObject is deactivated; isLocked mirrors that.
    /// </summary>
    void SetBatteryLockedState(BatteryDifficultyMatch battery, bool locked)
    {
        battery.batteryGameObject.SetActive(!locked);
        battery.SetLocked(locked);
    }

    /// <summary>
    /// Inspector pairing of a battery object and its tier. isLocked is private and not marked
    /// SerializeField, so it only reflects SetLocked calls made since load.
    /// </summary>
    [System.Serializable]
    class BatteryDifficultyMatch
    {
        public GameObject batteryGameObject;
        public BatteryDifficulty difficulty;
        bool isLocked;

        public BatteryDifficultyMatch(GameObject gameObject, BatteryDifficulty batteryDifficulty)
        {
            batteryGameObject = gameObject;
            difficulty = batteryDifficulty;
        }

        public bool IsLocked
        {
            get { return isLocked; }
        }

        public void SetLocked(bool locked)
        {
            isLocked = locked;
        }
    }
}
