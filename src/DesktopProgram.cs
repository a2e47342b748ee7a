/*
 * Runs an in-game computer's desktop: Start loads its saved state from the hard drive and then
 * either plays a one-time virus sequence or shows the icons. The virus sequence opens each popup
 * in turn, waits for the player to close them all, shows a blue screen with a sound for three
 * seconds and turns the computer off. Otherwise the music icon tracks whether any thumb drive
 * holds audio files, and it is rechecked each time a drive connects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Computer;

public class DesktopProgram : ComputerProgram
{

    [SerializeField] private List<ComputerWindow> _popups;
    [SerializeField] private GameObject _iconsRoot;
    [SerializeField] private GameObject _musicIcon;
    [SerializeField] private AudioClip _blueScreenClip;
    [SerializeField] private UnityEngine.Canvas _blueScreenOfDeath;

    /// <summary>
    /// Loaded in Start under the key DesktopState, so it is null until Start has run; DoVirusAsync
    /// writes it back under the same key.
    /// </summary>
    private DesktopProgramState _persistentState;


    protected override void OnEnable()
    {
        base.OnEnable();

        var driveArray = Computer.GetDevice<ThumbDriveArrayDevice>();
        if (driveArray != null)
        {
            driveArray.DriveConnected += OnThumbDriveConnected;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (Computer != null)
        {
            var driveArray = Computer.GetDevice<ThumbDriveArrayDevice>();
            if (driveArray != null)
            {
                driveArray.DriveConnected -= OnThumbDriveConnected;
            }
        }
    }

    protected override void Start()
    {
        base.Start();

        _persistentState = Computer.HardDrive.LoadOrCreateData<DesktopProgramState>("DesktopState");

        if (_persistentState.IsInfected)
        {
            // Icons stay hidden for the whole virus sequence, which ends by turning the computer
            // off.
            _iconsRoot.SetActive(false);
            StartCoroutine(DoVirusAsync());
        }
        else
        {
            RefreshIcons();
        }
    }

    private void RefreshIcons()
    {
        // Check if there are any thumbdrive music files
        bool thereAreSongs = false;
        var driveArray = Computer.GetDevice<ThumbDriveArrayDevice>();
        if (driveArray != null)
        {
            for (int i = 0; i < driveArray.Drives.Length; i++)
            {
                if (driveArray.Drives[i].AudioFiles.Length > 0)
                {
                    thereAreSongs = true;
                }
            }
        }
        // Shows the icon when at least one drive has one or more audio files; without a drive
        // array it stays hidden.
        _musicIcon.SetActive(thereAreSongs);
    }

    private IEnumerator DoVirusAsync()
    {
        WorldEventsManager.Instance.EventOccurredNoItem("COMPUTER_VIRUS_STARTED");

        // Clear and save the infected state
        _persistentState.IsInfected = false;
        // Saved before any popup opens, so the next Start reads IsInfected as false and the
        // sequence plays only once.
        Computer.HardDrive.SaveData("DesktopState", _persistentState);

        // Open all popups
        var popupsStillOpen = new List<ComputerWindow>(_popups);
        for (int i = 0; i < _popups.Count; i++)
        {
            var popup = _popups[i];

            // Bring popup to foreground when clicked
            var popupClickables = popup.GetComponentsInChildren<ComputerClickable>(true);
            for (int j = 0; j < popupClickables.Length; j++)
            {
                popupClickables[j].Clicked += delegate (ComputerClickable c) {
                    c.GetComponentInParent<ComputerWindow>().BringToForeground();
                };
            }

            popup.Closed += delegate (ComputerWindow p) {
                popupsStillOpen.Remove(p);
            };
            // Each popup finishes opening, and then 0.25 seconds pass before the next one starts.
            yield return popup.Open();
            yield return new WaitForSeconds(0.25f);
        }

        // Polls once per frame until every popup has raised Closed.
        while (popupsStillOpen.Count > 0)
        {
            yield return null;
        }

        // Turn on blue screen
        Computer.ShowSpecialScreen(_blueScreenOfDeath);
        Computer.Audio.Play(_blueScreenClip, 1f, 1f, true);
        yield return new WaitForSeconds(3f);

        WorldEventsManager.Instance.EventOccurredNoItem("COMPUTER_CRASHED");
        Computer.TurnOff();
    }

    private void OnThumbDriveConnected(ThumbDriveController thumbDrive)
    {
        RefreshIcons();
    }
}
