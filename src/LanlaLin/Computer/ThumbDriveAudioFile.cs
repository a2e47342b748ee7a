using System;
using UnityEngine;

namespace LanlaLin.Computer
{
    // One song file on a thumb drive.
    [Serializable]
    public class ThumbDriveAudioFile
    {
        public string FileName;
        public AudioClip AudioClip;
    }
}
