/*
 * Each call flips areCoilsExtended and passes the new value to every coil. Since the flag starts
 * true, the first call retracts all coils.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Teleportation;
public class GarageMechanicalAnimEvents : MonoBehaviour
{
    [SerializeField, Header("Teleport Coils")]
    TeleportCoilController[] teleportCoils;

    bool areCoilsExtended = true;

    void ToggleTeleportCoils()
    {
        areCoilsExtended = !areCoilsExtended;

        for (int i = 0; i < teleportCoils.Length; i++)
        {
            teleportCoils[i].SetExtended(areCoilsExtended);
        }
    }
}
