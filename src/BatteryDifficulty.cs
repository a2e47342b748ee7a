/*
 * Three battery difficulty levels, valued 0 to 2 by declaration order.
 */
using UnityEngine;
using UnityEngine.UI;

public enum BatteryDifficulty {
    Easy,
    Medium,
    Hard
}
