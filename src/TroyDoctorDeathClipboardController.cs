/*
 * Shows the given string on the clipboard's text.
 */
using TMPro;
using UnityEngine;

public class TroyDoctorDeathClipboardController : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro bodyText;

    public void SetText(string t)
    {
        bodyText.text = t;
    }
}
