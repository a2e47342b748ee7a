/*
 * Keeps the entry points other components call to attach or remove a hand blaster, but both only
 * log an error and change nothing.
 */
using UnityEngine;

public class HandBlasterAttacherController : MonoBehaviour
{
    [SerializeField]
    private GameObject handBlaster;
    [SerializeField]
    private Transform handBlasterLocation;
    [SerializeField]
    private LanlaLin.AnimatedHandController animatedHandController;

    private GameObject blaster;

    public void AttachHandBlaster()
    {
        Debug.LogError("HandBlaster is not longer used!");
    }

    public void RemoveHandBlaster()
    {
        Debug.LogError("HandBlaster is not longer used!");
    }
}
