/*
 * Mirrors each port's attach and detach events into the drives list while enabled, raising
 * DriveConnected or DriveDisconnected for items that carry a ThumbDriveController. Enabling also
 * counts drives already sitting in occupied ports. Disabling unsubscribes and forgets every drive
 * without raising DriveDisconnected, so re-enabling rebuilds the list from the ports.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin.Computer
{
    // The PC's USB bay: each port is an AttachablePoint, and an item with a ThumbDriveController
    // attached to one is a connected drive. Drives lists them in the order they were put in.
    public class ThumbDriveArrayDevice : MonoBehaviour
    {
        public event Action<ThumbDriveController> DriveConnected;
        public event Action<ThumbDriveController> DriveDisconnected;

        [SerializeField] private AttachablePoint[] _ports;

        private readonly List<ThumbDriveController> drives = new List<ThumbDriveController>();

        /// <summary>
        /// Returns a new copy on each read, so callers cannot change the list.
        /// </summary>
        public ThumbDriveController[] Drives { get { return drives.ToArray(); } }

        private void OnEnable()
        {
            for (int i = 0; i < _ports.Length; i++)
            {
                _ports[i].OnObjectWasAttached += OnPortAttached;
                _ports[i].OnObjectWasDetached += OnPortDetached;
                if (_ports[i].IsOccupied)
                {
                    // Only the first attached item of an occupied port is checked.
                    OnPortAttached(_ports[i], _ports[i].AttachedItems[0]);
                }
            }
        }

        private void OnDisable()
        {
            for (int i = 0; i < _ports.Length; i++)
            {
                _ports[i].OnObjectWasAttached -= OnPortAttached;
                _ports[i].OnObjectWasDetached -= OnPortDetached;
            }
            drives.Clear();
        }

        private void OnPortAttached(AttachablePoint port, AttachableItem item)
        {
            ThumbDriveController drive = item.GetComponent<ThumbDriveController>();
            // The Contains check keeps a drive from being listed twice, for example when an attach
            // event arrives for a drive already counted at enable.
            if (drive != null && !drives.Contains(drive))
            {
                drives.Add(drive);
                if (DriveConnected != null)
                {
                    DriveConnected(drive);
                }
            }
        }

        private void OnPortDetached(AttachablePoint port, AttachableItem item)
        {
            ThumbDriveController drive = item.GetComponent<ThumbDriveController>();
            // Remove returns false for an item that was never listed, so detaching a non-drive or
            // an unknown item raises no event.
            if (drive != null && drives.Remove(drive) && DriveDisconnected != null)
            {
                DriveDisconnected(drive);
            }
        }
    }
}
