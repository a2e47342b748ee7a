/*
 * Opens or closes one portal entrance whenever the player crosses another entrance, chosen by
 * crossing direction. OnEnable subscribes PlayerCrossed to the incoming and/or outgoing crossing
 * events of portalToListenTo according to the two flags. OnDisable removes the same handlers, so
 * the flags should not change while the component is enabled. When delayToggle is set, the change
 * happens half a second later through a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin.Portals
{
    public class TogglePortalOnPlayerCross : MonoBehaviour
    {
        [SerializeField]
        private PortalEntranceController portalToToggle;

        [SerializeField]
        private PortalEntranceController portalToListenTo;

        [SerializeField]
        private bool onIncoming = true;

        [SerializeField]
        private bool onOutgoing = true;

        [SerializeField]
        private bool delayToggle = true;

        void OnEnable()
        {
            if (onIncoming)
            {
                portalToListenTo.OnPlayerCrossedIncoming += PlayerCrossed;
            }

            if (onOutgoing)
            {
                portalToListenTo.OnPlayerCrossedOutgoing += PlayerCrossed;
            }
        }

        void OnDisable()
        {
            if (onIncoming)
            {
                portalToListenTo.OnPlayerCrossedIncoming -= PlayerCrossed;
            }

            if (onOutgoing)
            {
                portalToListenTo.OnPlayerCrossedOutgoing -= PlayerCrossed;
            }
        }

        private void PlayerCrossed(PortalEntranceController entranceController)
        {
            if(portalToToggle.State == PortalEntranceState.Open)
            {
                if (delayToggle)
                {
                    // The state is read again after this branch; with the delayed close the portal
                    // is still Open at that point, so only one coroutine starts per crossing.
                    StartCoroutine(DelayAndClosePortal());
                    
                }
                else
                {
                    portalToToggle.Close();
                }
            }

            if (portalToToggle.State == PortalEntranceState.Closed)
            {
                if (delayToggle)
                {
                    StartCoroutine(DelayAndOpenPortal());
                }
                else
                {
                    portalToToggle.Open();
                }
            }
        }

        IEnumerator DelayAndClosePortal()
        {
            // WaitForSeconds uses scaled time, so a time scale of 0 holds the toggle back.
            yield return new WaitForSeconds(0.5f);
            portalToToggle.Close();
        }

        IEnumerator DelayAndOpenPortal()
        {
            yield return new WaitForSeconds(0.5f);
            portalToToggle.Open();
        }
    }
}
