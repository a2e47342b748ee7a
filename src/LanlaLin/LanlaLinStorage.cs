using System;
using UnityEngine;

namespace LanlaLin
{
    // Registry of the player side of the game: the VR rig, the level root and the spectator UI. It
    // also owns the playspace scale, offset and rotation, raising an event whenever one changes.
    // It lives for the whole session.
    public class LanlaLinStorage : MonoBehaviour
    {
        private const string LevelControllerName = "LevelController";

        private static LanlaLinStorage _instance;

        private MasterHMDAndInputController masterHMDAndInputController;
        private GameObject levelController;
        private float playspaceScalar = 1f;
        private Vector3 playspacePositionalOffset = Vector3.zero;
        private Quaternion playspaceRotationalOffset = Quaternion.identity;

        public event Action<Vector3> OnPlayspacePositionalOffsetChanged;
        public event Action<Quaternion> OnPlayspaceRotationalOffsetChanged;
        public event Action<float> OnPlayspaceScalarChanged;

        // The current instance or null; never searches or creates.
        public static LanlaLinStorage no_instantiate_instance
        {
            get { return _instance; }
        }

        // The instance in the scene, or a new one when there is none.
        public static LanlaLinStorage Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<LanlaLinStorage>();
                    if (_instance == null)
                    {
                        _instance = new GameObject("_LanlaLinStorage").AddComponent<LanlaLinStorage>();
                    }
                }
                return _instance;
            }
        }

        // The player rig; found in the loaded scenes on first use (null while there is none).
        public MasterHMDAndInputController MasterHMDAndInputController
        {
            get
            {
                if (masterHMDAndInputController == null)
                {
                    masterHMDAndInputController = FindObjectOfType<MasterHMDAndInputController>();
                }
                return masterHMDAndInputController;
            }
        }

        // The root that loose level objects are put under, so they go with the level's scene. The
        // level's "LevelController" object, or a new one in the active scene.
        public GameObject LevelController
        {
            get
            {
                if (levelController == null)
                {
                    levelController = GameObject.Find(LevelControllerName);
                    if (levelController == null)
                    {
                        levelController = new GameObject(LevelControllerName);
                    }
                }
                return levelController;
            }
        }

        public SpectatorInterfaceController SpectatorInterfaceController { get; private set; }

        public float PlayspaceScalar
        {
            get { return playspaceScalar; }
        }

        public Vector3 PlayspacePositionalOffset
        {
            get { return playspacePositionalOffset; }
        }

        public Quaternion PlayspaceRotationalOffset
        {
            get { return playspaceRotationalOffset; }
        }

        public void SetSpectatorInterfaceController(SpectatorInterfaceController spectatorInterfaceController)
        {
            SpectatorInterfaceController = spectatorInterfaceController;
        }

        public void SetPlayspaceScalar(float scalar)
        {
            if (playspaceScalar == scalar)
            {
                return;
            }
            playspaceScalar = scalar;
            if (OnPlayspaceScalarChanged != null)
            {
                OnPlayspaceScalarChanged(scalar);
            }
        }

        public void SetPlayspacePositionalOffset(Vector3 offset)
        {
            if (playspacePositionalOffset == offset)
            {
                return;
            }
            playspacePositionalOffset = offset;
            if (OnPlayspacePositionalOffsetChanged != null)
            {
                OnPlayspacePositionalOffsetChanged(offset);
            }
        }

        public void SetPlayspaceRotationalOffset(Quaternion rotation)
        {
            if (playspaceRotationalOffset == rotation)
            {
                return;
            }
            playspaceRotationalOffset = rotation;
            if (OnPlayspaceRotationalOffsetChanged != null)
            {
                OnPlayspaceRotationalOffsetChanged(rotation);
            }
        }

        // The first instance persists across scenes; a later duplicate removes itself.
        private void Awake()
        {
            if (_instance == null || _instance == this)
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (_instance != this)
            {
                Destroy(gameObject);
            }
        }
    }
}
