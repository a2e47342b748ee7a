using UnityEngine;

namespace LanlaLin.Computer
{
    // A thumb drive item carrying audio files; put into a ThumbDriveArrayDevice port to read it.
    public class ThumbDriveController : MonoBehaviour
    {
        [SerializeField] private ThumbDriveAudioFile[] _audioFiles = new ThumbDriveAudioFile[0];

        public ThumbDriveAudioFile[] AudioFiles { get { return _audioFiles; } }
    }
}
