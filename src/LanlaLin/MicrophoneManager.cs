/*
 * Empty MonoBehaviour in the LanlaLin namespace, with no fields or behavior.
 */
using UnityEngine;


namespace LanlaLin
{
    public class MicrophoneManager : MonoBehaviour
    {

    }
}
