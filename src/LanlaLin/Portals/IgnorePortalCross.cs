using UnityEngine;

namespace LanlaLin.Portals
{
	/// <summary>
	/// When added to a portal, this object will be exluded from the cross clip when crossing through the portal
	/// </summary>
	public class IgnorePortalCross : MonoBehaviour
	{
	}
}
