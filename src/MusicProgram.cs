/*
 * Lists the audio files of the first thumb drive as selectable icons, plays the selected one
 * through the computer's audio device and animates a bar visualizer from the playing sound's
 * spectrum. RefreshSongs rebuilds the icon grid on each enable and whenever a drive connects or
 * disconnects, and it clears any selection first. SelectSong and PlaySong both call StopSong first
 * and then set the play and stop buttons, so the later call decides which button shows.
 * _selectedSongIndex indexes both _songFiles and _songIcons, which are filled in step and share
 * their order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using LanlaLin;
using LanlaLin.Computer;

public class MusicProgram : ComputerProgram
{
    [SerializeField] private GridLayoutGroup _songsGrid;
    [SerializeField] private GameObject _songIconPrefab;
    [SerializeField] private Transform _visualizerRoot;
    [SerializeField] private ComputerClickable _playButton;
    [SerializeField] private ComputerClickable _stopButton;

    private List<ThumbDriveAudioFile> _songFiles = new List<ThumbDriveAudioFile>();
    private List<MusicSongIcon> _songIcons = new List<MusicSongIcon>();
    private int _selectedSongIndex = -1;
    private Coroutine _songCoroutine;
    private AudioSource _songSource;
    private Transform[] _visualizerBars;

    protected override void Awake()
    {
        // Every direct child of _visualizerRoot is one bar, in child order.
        _visualizerBars = new Transform[_visualizerRoot.childCount];
        for (int i = 0; i < _visualizerRoot.childCount; i++)
        {
            _visualizerBars[i] = _visualizerRoot.GetChild(i);
        }
        base.Awake();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        _songSource = Computer.Audio.GetComponent<AudioSource>();

        _playButton.Pressed += OnPlayButtonPressed;
        _stopButton.Pressed += OnStopButtonPressed;
        _playButton.gameObject.SetActive(false);
        _stopButton.gameObject.SetActive(false);

        RefreshSongs();

        var driveArray = Computer.GetDevice<ThumbDriveArrayDevice>();
        if (driveArray != null)
        {
            driveArray.DriveConnected += OnThumbDriveConnected;
            driveArray.DriveDisconnected += OnThumbDriveDisconnected;
        }
    }

    protected override void OnDisable()
    {
        StopSong();

        if (Computer != null)
        {
            var driveArray = Computer.GetDevice<ThumbDriveArrayDevice>();
            if (driveArray != null)
            {
                driveArray.DriveConnected -= OnThumbDriveConnected;
                driveArray.DriveDisconnected -= OnThumbDriveDisconnected;
            }
            // Cleared only while a computer is present, so a later enable starts with nothing
            // selected.
            _selectedSongIndex = -1;
            _playButton.Pressed -= OnPlayButtonPressed;
            _stopButton.Pressed -= OnStopButtonPressed;
        }

        base.OnDisable();
    }

    private void RefreshSongs()
    {
        StopSong();
        SelectSong(-1);

        for (int i = 0; i < _songIcons.Count; i++)
        {
            Destroy(_songIcons[i].gameObject);
        }
        _songIcons.Clear();
        _songFiles.Clear();

        var driveArray = Computer.GetDevice<ThumbDriveArrayDevice>();
        // Only Drives[0] is read, so files on other drives are not listed.
        if (driveArray.Drives.Length > 0)
        {
            var drive = driveArray.Drives[0];
            for (int k = 0; k < drive.AudioFiles.Length; k++)
            {
                var songFile = drive.AudioFiles[k];
                // Copied on each iteration so that each Pressed handler selects its own index; the
                // loop variable k is shared by all iterations and would hold the final count when
                // a handler runs.
                int songIndex = k;

                var songIcon = Instantiate(_songIconPrefab).GetComponent<MusicSongIcon>();
                songIcon.NameText.text = songFile.FileName;

                songIcon.transform.SetParent(_songsGrid.transform, false);
                songIcon.transform.localPosition = Vector3.zero;
                songIcon.transform.localRotation = Quaternion.identity;
                songIcon.transform.localScale = Vector3.one;
                songIcon.Clickable.Pressed += delegate (ComputerClickable c) {
                    SelectSong(songIndex);
                };

                _songFiles.Add(songFile);
                _songIcons.Add(songIcon);
            }
        }
    }

    private void Update()
    {
        if (_songSource.isPlaying)
        {
            float[] samples = new float[64];
            _songSource.GetSpectrumData(samples, 0, FFTWindow.Triangle);

            for (int i = 0; i < _visualizerBars.Length; i++)
            {
                // Bars read the lower two thirds of the 64 spectrum bins: with 16 bars, bar 15
                // reads bin (int)(15/16 * 64 * 0.666) = 39, and no index reaches 43. The bin value
                // times 100, clamped to 0..1, is the target height, and the bar moves toward it by
                // Time.deltaTime * 20 each frame, about a third of the way at 60 frames per
                // second.
                _visualizerBars[i].localScale = Vector3.Lerp(_visualizerBars[i].localScale, new Vector3(1f, Mathf.Clamp01(samples[(int)(((float)i / _visualizerBars.Length) * samples.Length * 0.666f)] * 100f), 1f), Time.deltaTime * 20f);
            }
        }
    }

    private void ResetVisualizer()
    {
        if (_visualizerBars != null)
        {
            for (int i = 0; i < _visualizerBars.Length; i++)
            {
                _visualizerBars[i].localScale = new Vector3(1f, 0f, 1f);
            }
        }
    }

    private void SelectSong(int songIndex)
    {
        StopSong();

        // Unhighlights the previous icon before the index is replaced.
        if (_selectedSongIndex != -1)
        {
            _songIcons[_selectedSongIndex].SetHighlight(false);
        }
        _selectedSongIndex = songIndex;
        if (songIndex != -1)
        {
            _songIcons[songIndex].SetHighlight(true);
            _playButton.gameObject.SetActive(true);
            _stopButton.gameObject.SetActive(false);
        }
        else
        {
            _playButton.gameObject.SetActive(false);
            _stopButton.gameObject.SetActive(false);
        }
    }

    private void PlaySong(AudioClip clip)
    {
        StopSong();
        // Set after StopSong, which shows play and hides stop, so the stop button shows while the
        // song runs.
        _playButton.gameObject.SetActive(false);
        _stopButton.gameObject.SetActive(true);
        _songCoroutine = StartCoroutine(PlaySongAsync(clip));
    }

    private void StopSong()
    {
        if (_songCoroutine != null)
        {
            StopCoroutine(_songCoroutine);
            Computer.Audio.Stop();
        }
        ResetVisualizer();
        _playButton.gameObject.SetActive(true);
        _stopButton.gameObject.SetActive(false);
    }

    private IEnumerator PlaySongAsync(AudioClip clip)
    {
        Computer.Audio.Play(clip);
        // Polls the audio device each frame; once it stops, StopSong resets the visualizer and
        // buttons and the field is cleared.
        while (Computer.Audio.IsPlaying)
        {
            yield return null;
        }
        StopSong();
        _songCoroutine = null;
    }

    private void OnPlayButtonPressed(ComputerClickable clickable)
    {
        if (_selectedSongIndex != -1)
        {
            PlaySong(_songFiles[_selectedSongIndex].AudioClip);
        }
    }

    private void OnStopButtonPressed(ComputerClickable clickable)
    {
        StopSong();
    }

    private void OnThumbDriveConnected(ThumbDriveController thumbDrive)
    {
        RefreshSongs();
    }

    private void OnThumbDriveDisconnected(ThumbDriveController thumbDrive)
    {
        RefreshSongs();
    }
}
