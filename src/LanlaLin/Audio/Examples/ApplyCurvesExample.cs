using UnityEngine;
using LanlaLin.Audio;

namespace LanlaLin.Audio.Examples
{
    public class ApplyCurvesExample : MonoBehaviour
    {
        public AudioSourceHelper lorvevelAudioSource;
        public AnimationCurve volumeCurve;
        public AnimationCurve pitchCurve;


        void OnGUI()
        {

            // On screens above 100 dpi the GUI is drawn at double scale so the buttons stay
            // usable. The 300x300 area is scaled too.
            if (Screen.dpi > 100)
            {
                GUI.matrix = Matrix4x4.Scale(Vector3.one * 2);
            }

            GUILayout.BeginArea(new Rect(10, 10, 300, 300));

            GUILayout.BeginVertical();

            // Apply the volume curve
            if (GUILayout.Button("ApplyVolumeCurve()"))
            {
                lorvevelAudioSource.ApplyVolumeCurve(volumeCurve, 0);
            }

            // Apply the pitch curve
            if (GUILayout.Button("ApplyPitchCurve()"))
            {
                lorvevelAudioSource.ApplyPitchCurve(pitchCurve, 0);
            }

            // Stop the curves and set the volume and pitch scale values to the same value as the prefabs values.
            if(GUILayout.Button("Reset"))
            {
                // Stops running curves and sets both scales back to 1.
                lorvevelAudioSource.StopAllCurves();
                lorvevelAudioSource.VolumeScale = 1;
                lorvevelAudioSource.PitchScale = 1;
            }

            GUILayout.EndVertical();

            GUILayout.EndArea();
        }
    }
}
