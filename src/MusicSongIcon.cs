/*
 * One song entry in the music grid: it exposes its clickable area and name label, and SetHighlight
 * shows or hides its highlight image.
 */
using UnityEngine;
using UnityEngine.UI;
using LanlaLin.Computer;

public class MusicSongIcon : MonoBehaviour
{
    [SerializeField] private ComputerClickable _clickable;
    [SerializeField] private Text _nameText;
    [SerializeField] private Image _highlight;

    public Text NameText { get { return _nameText; } }
    public ComputerClickable Clickable { get { return _clickable; } }

    public void SetHighlight(bool highlight)
    {
        _highlight.enabled = highlight;
    }
}
