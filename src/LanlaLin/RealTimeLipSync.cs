using UnityEngine;
using LanlaLin.Audio;
using System.Collections.Generic;

namespace LanlaLin {
    /// <summary>
    /// Guarantees that the context fetched in Awake exists. The AudioSource fetched next to it has
    /// no such guarantee.
    /// </summary>
    [RequireComponent (typeof (OVRLipSyncContext))]
    /// <summary>
    /// Args:
    /// modelVisemePrefix: Prefix to be prepended to each viseme passed in by the OVR plugin should you want
    ///    to name your visemes && their mappings distinctly from the OVR ones (e.g. Mouth_A vs. A). Leave blank
    ///    if the names are the same.
    /// modelVisemeSuffix: Same function as modelVisemePrefix, but the suffix to be appended to the viseme.
    /// previewRenderer: Renderer for the mouth blend shape
    /// modelVisemesToZero: Model visemes that are set to 0 every frame while audio is playing.
    ///    
    /// Mappings struct:
    /// Specify a String for the label (should your model differ from the naming structure of the OVR ones)
    /// corresponding to each OVR viseme. If the name is empty, then the
    /// OVR viseme is not mapped to any blend shape.
    /// Specify a string, for each OVR viseme, that contains the 
    /// the actual label NOT including the the prefix and/or suffix that you
    /// may have supplied in the args above. Should be exactly as in the Maya scene.
    /// e.g.
    /// Model viseme name: "Mouth_AA_Smile"
    /// OVR viseme string: "AA_Smile"
    /// Prefix: "Mouth_"
    /// Suffix: "" (not supplied above)
    /// </summary>    

    
    /// <summary>
    /// Real Time Lip Sync.
    /// </summary>
    public class RealTimeLipSync : MonoBehaviour {
        [SerializeField]
        private string[] modelVisemesToZero;
        [SerializeField]
        private string modelVisemePrefix;
        [SerializeField]
        private string modelVisemeSuffix;
        [SerializeField]
        private SkinnedMeshRenderer previewRenderer;
        /// <summary>
        /// There is one entry per OVR viseme, and all start unmapped, so no blend shape moves until
        /// model names are filled in. If two entries name the same plugin viseme, the later one
        /// overwrites the earlier in Awake.
        /// </summary>
        [SerializeField]
        private VisemeMapping[] visemeMappings = new VisemeMapping[] {
            new VisemeMapping()
            {
                PluginViseme = OVRLipSync.ovrLipSyncViseme.sil,
                ModelViseme = string.Empty
            },
            new VisemeMapping() 
            {
                PluginViseme = OVRLipSync.ovrLipSyncViseme.PP,
                ModelViseme = string.Empty
            },
            new VisemeMapping() 
            {
                PluginViseme = OVRLipSync.ovrLipSyncViseme.FF,
                ModelViseme = string.Empty
            },
            new VisemeMapping()
            {
                PluginViseme = OVRLipSync.ovrLipSyncViseme.TH,
                ModelViseme = string.Empty
            },
            new VisemeMapping() 
            {
                PluginViseme = OVRLipSync.ovrLipSyncViseme.DD,
                ModelViseme = string.Empty
            },
            new VisemeMapping()
            {
                PluginViseme = OVRLipSync.ovrLipSyncViseme.kk,
                ModelViseme = string.Empty
            },
            new VisemeMapping() 
            {
                PluginViseme = OVRLipSync.ovrLipSyncViseme.CH,
                ModelViseme = string.Empty
            },
            new VisemeMapping() 
            {
                PluginViseme = OVRLipSync.ovrLipSyncViseme.SS,
                ModelViseme = string.Empty
            },
            new VisemeMapping() 
            {
                PluginViseme = OVRLipSync.ovrLipSyncViseme.nn,
                ModelViseme = string.Empty
            },
            new VisemeMapping() 
            {
                PluginViseme = OVRLipSync.ovrLipSyncViseme.RR,
                ModelViseme = string.Empty
            },
            new VisemeMapping() 
            {
                PluginViseme = OVRLipSync.ovrLipSyncViseme.aa,
                ModelViseme = string.Empty
            },
            new VisemeMapping() 
            {
                PluginViseme = OVRLipSync.ovrLipSyncViseme.E,
                ModelViseme = string.Empty
            },
            new VisemeMapping() 
            {
                PluginViseme = OVRLipSync.ovrLipSyncViseme.ih,
                ModelViseme = string.Empty
            },
            new VisemeMapping() 
            {
                PluginViseme = OVRLipSync.ovrLipSyncViseme.oh,
                ModelViseme = string.Empty
            },
            new VisemeMapping() 
            {
                PluginViseme = OVRLipSync.ovrLipSyncViseme.ou,
                ModelViseme = string.Empty
            }
        };

        [System.Serializable]
        private class VisemeMapping
        {
            public OVRLipSync.ovrLipSyncViseme PluginViseme;
            public string ModelViseme;
        }

        /// <summary>
        /// Keyed by the integer value of the plugin viseme enum. LateUpdate looks keys up by
        /// position in the frame's Visemes array, so enum value and array position must match.
        /// </summary>
        private Dictionary<int, int> pluginToModelVisemeIndex = new Dictionary<int, int>();

        private int[] modelVisemeIndicesToZero;
        // To get viseme data
        private OVRLipSyncContext lipSyncContext;

        // To check whether audio is playing
        private AudioSource audioSource;

        // A empty viseme frame
        private OVRLipSync.ovrLipSyncFrame currentOvrFrame = new OVRLipSync.ovrLipSyncFrame(0);

        private void Awake()
        {
            lipSyncContext = GetComponent<OVRLipSyncContext>();
            audioSource = GetComponent<AudioSource>();


            // Entries with a null or empty model name add no key, and that is what leaves a plugin
            // viseme unmapped.
            foreach (var kvp in visemeMappings)
            {
                if (!string.IsNullOrEmpty(kvp.ModelViseme))
                {
                    // The full blend shape name is prefix + name + suffix, e.g. "Mouth_" +
                    // "AA_Smile" + "" gives "Mouth_AA_Smile". Unity returns -1 when no blend shape
                    // has that name.
                    pluginToModelVisemeIndex[(int)kvp.PluginViseme] = previewRenderer.sharedMesh.GetBlendShapeIndex(modelVisemePrefix + kvp.ModelViseme + modelVisemeSuffix);
                }
            }

            // Names are resolved to indices once here, so LateUpdate does no string lookups.
            modelVisemeIndicesToZero = new int[modelVisemesToZero.Length];
            for (int i = 0; i < modelVisemesToZero.Length; i++)
            {
                modelVisemeIndicesToZero[i] = previewRenderer.sharedMesh.GetBlendShapeIndex(modelVisemePrefix + modelVisemesToZero[i] + modelVisemeSuffix);
            }
            // This component is optional; when it is absent nothing is changed.
            var pooled = GetComponent<AudioSourceHelper>();
            if (pooled != null)
            {
                pooled.SetUseEnablingOptimization(false);
            }
        }

        private bool HasVisemeMapping(int pluginVisemeIndex)
        {
            return pluginToModelVisemeIndex.ContainsKey(pluginVisemeIndex);
        }

        /// <summary>
        /// Runs after Update and animation evaluation, so the weights written here are the ones
        /// rendered this frame.
        /// </summary>
        void LateUpdate()
        {
            // While no audio plays, blend shapes are left alone and keep the weights from the last
            // frame that had audio.
            if (audioSource.isPlaying)
            {          
                // NOTE: Zero out first so that the mapped visemes below
                // can override these blend shapes
                for(int i = 0; i < modelVisemeIndicesToZero.Length; i++)
                {
                    previewRenderer.SetBlendShapeWeight(modelVisemeIndicesToZero[i], 0);
                }

                // Get the current viseme frame    
                lipSyncContext.GetCurrentPhonemeFrame(ref currentOvrFrame);
                for(int i = 0; i < currentOvrFrame.Visemes.Length; i++)
                {
                    // If there is a mapping for this viseme, map it
                    if (HasVisemeMapping(i))
                    {
                        // Plugin viseme weights run from 0 to 1 and blend shape weights from 0 to
                        // 100, so 0.35 becomes 35.
                        previewRenderer.SetBlendShapeWeight(pluginToModelVisemeIndex[i], currentOvrFrame.Visemes[i] * 100);
                    }
                }           
            }            
        }        
    }
}
