/*
 * Callback type that receives the smart watch controller it concerns.
 */
using UnityEngine;
using LanlaLin;
using UnityEngine.UI;

public delegate void SmartWatchCallEventHandler(SmartWatchController smartWatch);
