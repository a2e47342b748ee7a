using UnityEngine;

// Describes a collectible cassette; the found cassettes are saved by cassetteName.
[CreateAssetMenu(menuName = "LanlaLin/CassetteData")]
public class CassetteData : ScriptableObject
{
    public string cassetteName;

    // A recording of the tape's name, set on tapes made by the combinator; may be null.
    public AudioClip optionalNameClip;
}
