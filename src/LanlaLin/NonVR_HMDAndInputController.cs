/*
 * Subclass that adds nothing to MasterHMDAndInputController and inherits all of its behavior.
 */
using UnityEngine;

namespace LanlaLin
{
    public class NonVR_HMDAndInputController : MasterHMDAndInputController
    {

    }
}
