/*
 * An AttachablePoint that also carries serialized renderer and collider arrays, exposed read-only
 * to other code.
 */
using UnityEngine;
using LanlaLin;

public class AttachablePortalPoint : AttachablePoint
{
	[SerializeField]
	private Renderer[] tunneledRenderers;
	[SerializeField]
	private Collider[] tunneledColliders;

	/// <summary>
	/// Returns the serialized array itself, so callers can change its elements.
	/// </summary>
	public Renderer[] TunneledRenderers { get { return tunneledRenderers; } }
	public Collider[] TunneledColliders { get { return tunneledColliders; } }
}
