/*
 * Four music categories, valued 0 to 3, with Generic last.
 */
using System;
using UnityEngine;

public enum MusicCategoryType {
    Action,
    Drama,
    Puzzle,
    Generic
}
