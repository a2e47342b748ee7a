/*
 * Draws an immediate-mode GUI with one button per clip and one per preset; a click plays through
 * AudioManager at audioTransform.
 */
using UnityEngine;
using LanlaLin.Audio;

namespace LanlaLin.Audio.Examples
{
    public class AudioManagerPlayExample : MonoBehaviour
    {
        public Transform audioTransform;
        public AudioClip[] clips;
        public AudioSourceHelper[] presets;



        void OnGUI()
        {

            // Doubles GUI scale on high-density screens so the buttons stay usable.
            if (Screen.dpi > 100)
            {
                GUI.matrix = Matrix4x4.Scale(Vector3.one * 2);
            }

            GUILayout.BeginArea(new Rect(10, 10, 300, 300));

            GUILayout.BeginVertical();


            GUILayout.Label("AudioClips:");

            // Play any of the clips by clip name.
            foreach(AudioClip clip in clips)
            {
                if(GUILayout.Button(clip.name))
                {
                    AudioManager.Instance.Play(clip, audioTransform, 1f, 1f);
                }
            }


            GUILayout.Label("Presets:");

            // Play any of the presets by the AudioSourceHelpers gameObject name.
            foreach(AudioSourceHelper preset in presets)
            {
                if(GUILayout.Button(preset.gameObject.name))
                {
                    // A preset supplies both the clip and the settings, passing its own Clip
                    // together with itself.
                    AudioManager.Instance.Play(preset.Clip, preset, audioTransform, 1f, 1f);
                }
            }
            
            GUILayout.EndVertical();

            GUILayout.EndArea();
        }
    }
}
