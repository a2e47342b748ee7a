using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin.SceneManagement
{
    // Sits on the single root object of a scene and switches the scene's content (the root's
    // children) on and off, one child a frame, so that a scene loaded in the background can be
    // brought in and put away without a hitch. A scene whose children are all inactive when it
    // wakes starts deactivated. IsActivated turns true when an activation completes and false when
    // a deactivation completes; a started switch always completes on a later frame.
    public class SceneController : MonoBehaviour
    {
        public event Action<SceneController> OnActivationComplete;
        public event Action<SceneController> OnDeactivationStarted;
        public event Action<SceneController> OnDeactivationComplete;

        public bool IsActivated { get; private set; }

        public bool IsDelayedActivationInProgress { get; private set; }

        public bool IsDelayedDeactivationInProgress { get; private set; }

        public string SceneName
        {
            get { return sceneName; }
        }

        // Spawns at runtime go under this child, so they switch off with the scene.
        public Transform TransientRoot
        {
            get
            {
                if (transientRoot == null)
                {
                    transientRoot = new GameObject("TransientRoot").transform;
                    transientRoot.SetParent(transform, false);
                    bool live = IsDelayedActivationInProgress || (IsActivated && !IsDelayedDeactivationInProgress);
                    if (!live)
                    {
                        transientRoot.gameObject.SetActive(false);
                        switchedOff.Add(transientRoot.gameObject);
                    }
                }
                return transientRoot;
            }
        }

        private string sceneName;
        private Transform transientRoot;
        private Coroutine routine;

        // The children that a deactivation (or the dormant start) left off, for the next activation.
        private readonly List<GameObject> switchedOff = new List<GameObject>();

        private void Awake()
        {
            // Read now: a root later marked DontDestroyOnLoad would report that scene instead.
            sceneName = gameObject.scene.name;
            foreach (Transform child in transform)
            {
                IsActivated |= child.gameObject.activeSelf;
            }
            if (!IsActivated)
            {
                foreach (Transform child in transform)
                {
                    switchedOff.Add(child.gameObject);
                }
            }
        }

        // Reverses a deactivation in progress; on a scene that is already on it only reports
        // completion again.
        public void BeginDelayedActivation()
        {
            if (IsDelayedActivationInProgress)
            {
                return;
            }
            if (IsDelayedDeactivationInProgress)
            {
                StopCoroutine(routine);
                IsDelayedDeactivationInProgress = false;
            }
            else if (IsActivated)
            {
                if (OnActivationComplete != null)
                {
                    OnActivationComplete(this);
                }
                return;
            }
            IsDelayedActivationInProgress = true;
            routine = StartCoroutine(ActivateRoutine());
        }

        // Reverses an activation in progress; on a scene that is already off it only reports
        // completion again.
        public void BeginDelayedDeactivation()
        {
            if (IsDelayedDeactivationInProgress)
            {
                return;
            }
            if (IsDelayedActivationInProgress)
            {
                StopCoroutine(routine);
                IsDelayedActivationInProgress = false;
            }
            else if (!IsActivated)
            {
                if (OnDeactivationComplete != null)
                {
                    OnDeactivationComplete(this);
                }
                return;
            }
            IsDelayedDeactivationInProgress = true;
            if (OnDeactivationStarted != null)
            {
                OnDeactivationStarted(this);
            }
            routine = StartCoroutine(DeactivateRoutine());
        }

        private IEnumerator ActivateRoutine()
        {
            yield return null;
            // By index: a child switched on may add the transient root to the list meanwhile.
            for (int i = 0; i < switchedOff.Count; i++)
            {
                GameObject child = switchedOff[i];
                if (child != null && !child.activeSelf)
                {
                    child.SetActive(true);
                    yield return null;
                }
            }
            switchedOff.Clear();
            IsActivated = true;
            IsDelayedActivationInProgress = false;
            routine = null;
            if (OnActivationComplete != null)
            {
                OnActivationComplete(this);
            }
        }

        private IEnumerator DeactivateRoutine()
        {
            yield return null;
            List<GameObject> children = new List<GameObject>();
            foreach (Transform child in transform)
            {
                children.Add(child.gameObject);
            }
            for (int i = 0; i < children.Count; i++)
            {
                if (children[i] != null && children[i].activeSelf)
                {
                    children[i].SetActive(false);
                    switchedOff.Add(children[i]);
                    yield return null;
                }
            }
            IsActivated = false;
            IsDelayedDeactivationInProgress = false;
            routine = null;
            if (OnDeactivationComplete != null)
            {
                OnDeactivationComplete(this);
            }
        }
    }
}
