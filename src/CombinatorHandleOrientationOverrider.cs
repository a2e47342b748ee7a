/*
 * Component holding a serialized Euler orientation, (-90, 0, 0) unless set in the editor.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorHandleOrientationOverrider : MonoBehaviour
{
    public Vector3 overrideOrientation = new Vector3(-90, 0, 0);
}
