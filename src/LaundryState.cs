/*
 * Three laundry states, Dirty, Wet and Clean, valued 0, 1 and 2.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public enum LaundryState {
    Dirty,
    Wet,
    Clean
}
