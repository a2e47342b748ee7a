/*
 * Exposes a serialized AttachablePoint through a read-only property.
 */
using UnityEngine;
using LanlaLin;

public class AttachPointAccessor : MonoBehaviour 
{
	[SerializeField]
	private AttachablePoint point;
	
    public AttachablePoint Point
    {
        get { return point; }
    }
}
