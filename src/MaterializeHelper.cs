using UnityEngine;
using System.Collections;
using LanlaLin;
using LanlaLin.Audio;

/// <summary>
/// Static helper class containing methods that can be used to materialize an item:
/// Where it starts from a holographic wireframe state and then gets fully "solid".
/// </summary>
public class MaterializeHelper {

	/// <summary>
	/// Fired after every renderer has been switched to the wireframe; the three arrays are
	/// index-aligned, one entry per renderer.
	/// </summary>
	public static System.Action<GameObject, Renderer[], Material[], Color[]> OnMaterializeStart;
	public static System.Action<GameObject, Renderer[], Material[], Color[]> OnMaterializeComplete;

	/// <summary>
	/// Property IDs stay 0 until InitPropertyIDsIfNeeded runs, so every routine calls it before
	/// touching a material.
	/// </summary>
	private static int colorPropertyID = 0;
	private static int emissionPropertyID = 0;
	private static int wireColorPropertyID = 0;
	private static bool hasInitPropertyIDs = false;

	/// <summary>
	/// Only the first call looks the IDs up; later calls return at once.
	/// </summary>
	public static void InitPropertyIDsIfNeeded() {
		if (!hasInitPropertyIDs) {
			hasInitPropertyIDs = true;
			colorPropertyID = Shader.PropertyToID("_Color");
			emissionPropertyID = Shader.PropertyToID("_EmissionColor");
			wireColorPropertyID = Shader.PropertyToID("_WireColor");
		}
	}

	/// <summary>
	/// Imposes a clone shader material over the item's meshes, then fades it away like a closing hologram, then fades in its solid materials.
	/// </summary>
	/// <param name='host'>MonoBehaviour on which to start the coroutine (we do this so that the coroutine does not stop if the item or something else is destroyed)</param>
	/// <param name='useObjectSuspension'>Whether to temporarily suspend the item (no rigidbody, no updating, no colliders, etc)</param>
	/// <param name='wireFrameFadeDuration'>How long we should take to fade the item out into its wireframe</param>
	/// <param name='wireFramePauseDuration'>How long we should pause in the hologram wireframe state before showing the real, materialized model again</param>
	/// <param name='solidFadeDuration'>How long, after becoming solid again, to fade in the item's solid materials</param>
	/// <param name='endFadeHangDuration'>How long to hang after the item has finished fading into its solid materials before enabling it in the normal way</param>
	/// <param name='extraRenderers'>Extra renderers to include for the effect</param>
	public static Coroutine MaterializeItem(MonoBehaviour host, GameObject item, Material wireframeMaterial, ParticleSystem[] particleEffects, Color initialFrameColor, Color finalFrameColor, Color initialWireColor, Color finalWireColor, Color initialSolidTintColor, Color initialSolidEmissionColor, float wireFrameFadeDuration = 1f, float wireFramePauseDuration = 0.25f, float solidFadeDuration = 0.5f, bool useObjectSuspension = true, float endFadeHangDuration = 0.25f, AudioClip appearClip = null, Renderer[] extraRenderers = null, bool doParticleEffects = true) {
		// The routine runs on host, not on item, so disabling or destroying host stops the whole
		// effect.
		return host.StartCoroutine(MaterializeRoutine(host, item, wireframeMaterial, particleEffects, initialFrameColor, finalFrameColor, initialWireColor, finalWireColor, initialSolidTintColor, initialSolidEmissionColor, wireFrameFadeDuration, wireFramePauseDuration, solidFadeDuration, useObjectSuspension, endFadeHangDuration, appearClip, extraRenderers, doParticleEffects));
	}

	static private IEnumerator MaterializeRoutine(MonoBehaviour host, GameObject item, Material wireframeMaterial, ParticleSystem[] particleEffects, Color initialFrameColor, Color finalFrameColor, Color initialWireColor, Color finalWireColor, Color initialSolidTintColor, Color initialSolidEmissionColor, float wireFrameFadeDuration, float wireFramePauseDuration, float solidFadeDuration, bool useObjectSuspension, float endFadeHangDuration, AudioClip appearClip, Renderer[] extraRenderers, bool doParticleEffects) {
		InitPropertyIDsIfNeeded();

		if (useObjectSuspension) {
			SetObjectSuspendedState(item, true);
		}
		if (doParticleEffects) {
			SetMaterializeEffectsActive(true, particleEffects);
		}

		// GetComponentsInChildren skips inactive objects by default, and disabled renderers are
		// dropped below, so hidden parts are never turned into wireframe and never shown when
		// materials are restored.
		Renderer[] childRenderers = item.GetComponentsInChildren<Renderer>();
		System.Collections.Generic.List<Renderer> renderersList = new System.Collections.Generic.List<Renderer>();
		renderersList.AddRange(childRenderers);
		if (extraRenderers != null) {
			renderersList.AddRange(extraRenderers);
		}
		for (int i = 0; i < renderersList.Count; i++) {
			if (!renderersList[i].enabled) {
				// Stepping i back after RemoveAt checks the element that shifted into the removed
				// slot.
				renderersList.RemoveAt(i);
				i--;
			}
		}
		Renderer[] renderers = renderersList.ToArray();
		Material[] originalMaterials = new Material[renderers.Length];
		Color[] originalColors = new Color[renderers.Length];
		for (int i = 0; i < renderers.Length; i++) {
			// Reading .material gives this renderer its own material instance, and that instance
			// is what gets put back later.
			originalMaterials[i] = renderers[i].material;
			if (originalMaterials[i].HasProperty(colorPropertyID)) {
				originalColors[i] = originalMaterials[i].GetColor(colorPropertyID);
			}
			else {
				// Without a _Color property the fade still needs a target, so white is used.
				originalColors[i] = Color.white;
			}
			// Reading .material after this assignment gives a per-renderer copy of the wireframe,
			// so setting its colour leaves the shared asset untouched.
			renderers[i].material = wireframeMaterial;
			renderers[i].material.SetColor(colorPropertyID, initialFrameColor);
		}
		if (OnMaterializeStart != null) {
			OnMaterializeStart(item, renderers, originalMaterials, originalColors);
		}
		// Not awaited: the wire colour fades over the first half while the frame colour fade below
		// runs.
		host.StartCoroutine(FadeMeshColor(renderers, initialWireColor, finalWireColor, wireFrameFadeDuration/2f, wireColorPropertyID));
		if (appearClip != null) {
			AudioManager.Instance.Play(appearClip, item.transform.position, 1f, 1f);
		}
		// With wireFrameFadeDuration = 1, the wire fades over 0 to 0.5s, the frame waits 0.25s and
		// then fades over 0.25 to 1.0s, so the stage lasts exactly wireFrameFadeDuration.
		yield return new WaitForSeconds(wireFrameFadeDuration*0.25f);
		yield return host.StartCoroutine(FadeMeshColor(renderers, initialFrameColor, finalFrameColor, wireFrameFadeDuration*0.75f, colorPropertyID));
		yield return new WaitForSeconds(wireFramePauseDuration);
		for (int i = 0; i < renderers.Length; i++) {
			// A material destroyed during the waits compares equal to null; that renderer keeps
			// the wireframe and an error is logged.
			if (originalMaterials[i] != null) {
				renderers[i].material = originalMaterials[i];
				renderers[i].material.SetColor(colorPropertyID, originalColors[i]);
			}
			else {
				Debug.LogError("Material for "+renderers[i].gameObject.name+" became null", renderers[i].gameObject);
			}
		}
		// Tint and emission fade together for solidFadeDuration, and the wait below matches that
		// length.
		host.StartCoroutine(FadeMeshMultipleColors(renderers, initialSolidTintColor, originalColors, solidFadeDuration, colorPropertyID));
		host.StartCoroutine(FadeMeshColor(renderers, initialSolidEmissionColor, Color.black, solidFadeDuration, emissionPropertyID));
		yield return new WaitForSeconds(solidFadeDuration);
		// Particles are stopped here even when doParticleEffects was false.
		SetMaterializeEffectsActive(false, particleEffects);
		if (useObjectSuspension) {
			yield return new WaitForSeconds(endFadeHangDuration);
			// The item can be destroyed during the waits; Unity's null check catches that.
			if (item != null) {
				SetObjectSuspendedState(item, false);
			}
			else {
				Debug.LogWarning("Tried to end the item's suspended state, but the root GameObject of the item being materialized no longer exists.", host);
			}
		}
		// Without suspension this fires straight after the solid fade, with no hang.
		if (OnMaterializeComplete != null) {
			OnMaterializeComplete(item, renderers, originalMaterials, originalColors);
		}
	}



	/// <summary>
	/// Imposes a clone shader material over the item's meshes, then fades it in like a closing hologram, then fades out its solid materials.
	/// </summary>
	/// <param name='host'>MonoBehaviour on which to start the coroutine (we do this so that the coroutine does not stop if the item or something else is destroyed)</param>
	/// <param name='useObjectSuspension'>Whether to temporarily suspend the item (no rigidbody, no updating, no colliders, etc)</param>
	/// <param name='wireFrameFadeDuration'>How long we should take to fade the item out into its wireframe</param>
	/// <param name='wireFramePauseDuration'>How long we should pause in the hologram wireframe state before showing the real, materialized model again</param>
	/// <param name='solidFadeDuration'>How long, after becoming solid again, to fade in the item's solid materials</param>
	/// <param name='endFadeHangDuration'>How long to hang after the item has finished fading into its solid materials before enabling it in the normal way</param>
	/// <param name='audioSourcePreset'>An AudioSource can be optionally supplied as a component preset for playing the appear clip (references can be otherwise lost during scene loads)</param>
	/// <param name='extraRenderers'>Extra renderers to include for the effect</param>
	public static Coroutine MaterializeItemBackwards(MonoBehaviour host, GameObject item, Material wireframeMaterial, ParticleSystem[] particleEffects, Color initialFrameColor, Color finalFrameColor, Color initialWireColor, Color finalWireColor, Color initialSolidTintColor, Color initialSolidEmissionColor, float wireFrameFadeDuration = 1f, float wireFramePauseDuration = 0.25f, float solidFadeDuration = 0.5f, bool useObjectSuspension = true, float endFadeHangDuration = 0.25f, AudioClip appearClip = null, AudioSourceHelper audioSourcePreset = null, Renderer[] extraRenderers = null, bool doParticleEffects = true) {
		return host.StartCoroutine(MaterializeItemBackwardsRoutine(host, item, wireframeMaterial, particleEffects, initialFrameColor, finalFrameColor, initialWireColor, finalWireColor, initialSolidTintColor, initialSolidEmissionColor, wireFrameFadeDuration, wireFramePauseDuration, solidFadeDuration, useObjectSuspension, endFadeHangDuration, appearClip, audioSourcePreset, extraRenderers, doParticleEffects));
	}

	/// <summary>
	/// Order is the reverse of MaterializeRoutine: the colour fade takes solidFadeDuration, then
	/// the wireframe fade takes wireFrameFadeDuration, then the pause, then the cached materials
	/// are put back.
	/// </summary>
	static private IEnumerator MaterializeItemBackwardsRoutine(MonoBehaviour host, GameObject item, Material wireframeMaterial, ParticleSystem[] particleEffects, Color initialFrameColor, Color finalFrameColor, Color initialWireColor, Color finalWireColor, Color initialSolidTintColor, Color initialSolidEmissionColor, float wireFrameFadeDuration, float wireFramePauseDuration, float solidFadeDuration, bool useObjectSuspension, float endFadeHangDuration, AudioClip appearClip, AudioSourceHelper audioSourcePreset, Renderer[] extraRenderers, bool doParticleEffects) {
		InitPropertyIDsIfNeeded();
		// Get the depth of items, material, and colors...
		Renderer[] childRenderers = item.GetComponentsInChildren<Renderer>();
		System.Collections.Generic.List<Renderer> renderersList = new System.Collections.Generic.List<Renderer>();
		renderersList.AddRange(childRenderers);
		if (extraRenderers != null) {
			renderersList.AddRange(extraRenderers);
		}
		for (int i = 0; i < renderersList.Count; i++) {
			if (!renderersList[i].enabled) {
				renderersList.RemoveAt(i);
				i--;
			}
		}
		Renderer[] renderers = renderersList.ToArray();
		Material[] materials = new Material[renderers.Length];
		// Entries for materials without _Color stay at the default (0,0,0,0) rather than white.
		Color[] originalColors = new Color[renderers.Length]; // cache original colors
		for (int i = 0; i < renderers.Length; i++) {
			if (renderers[i] != null) {
				materials[i] = renderers[i].material;
				if (materials[i].HasProperty(colorPropertyID)) {
					originalColors[i] = materials[i].GetColor(colorPropertyID);
				}
			}
		}

		// Apply the solid materials...
		for (int i = 0; i < renderers.Length; i++) {
			renderers[i].material = materials[i];
			renderers[i].material.SetColor(colorPropertyID, originalColors[i]);
		}
		// Fade IN the actual material
		host.StartCoroutine(FadeMeshMultipleColorsBackwards(renderers, originalColors, initialSolidTintColor, solidFadeDuration, colorPropertyID));
		host.StartCoroutine(FadeMeshColor(renderers, Color.black, initialSolidEmissionColor, solidFadeDuration, emissionPropertyID));
		yield return new WaitForSeconds(solidFadeDuration);
		// Set the materials back to wireframe for the final stage
		for (int i = 0; i < renderers.Length; i++) {
			renderers[i].material = wireframeMaterial;
			renderers[i].material.SetColor(colorPropertyID, initialFrameColor);
		}
		// Fade OUT the wireframe...
		host.StartCoroutine(FadeMeshColor(renderers, finalWireColor, initialWireColor, wireFrameFadeDuration/2f, wireColorPropertyID));
		if (appearClip != null) {
			AudioManager.Instance.Play(appearClip, audioSourcePreset, item.transform.position, 1f, 1f);
		}
		yield return new WaitForSeconds(wireFrameFadeDuration*0.25f);
		yield return host.StartCoroutine(FadeMeshColor(renderers, finalFrameColor, initialFrameColor, wireFrameFadeDuration*0.75f, colorPropertyID));
		yield return new WaitForSeconds(wireFramePauseDuration);
		// Set the materials back to solid once everything's done
		for (int i = 0; i < renderers.Length; i++) {
			if (renderers[i] != null) {
				renderers[i].material = materials[i];
				renderers[i].material.SetColor(colorPropertyID, originalColors[i]);
			}
		}
	}

	// Fades the color of a mesh between two colors
	static private IEnumerator FadeMeshColor(Renderer[] renderers, Color initColor, Color finalColor, float duration, int propertyName) {
		// Time.time is scaled game time, so pausing with timeScale also pauses the fade.
		float timer = Time.time + duration;
		float startTime = Time.time;
		Color tempColor = initColor;
		// With duration 0 the loop still runs one frame showing initColor before the final colour
		// is set.
		while (Time.time <= timer) {
			tempColor = Color.Lerp(initColor, finalColor, Mathf.InverseLerp(startTime, timer, Time.time));
			for (int i = 0; i < renderers.Length; i++) {
				renderers[i].material.SetColor(propertyName, tempColor);
			}
			yield return null;
		}
		// The last loop frame usually stops short of t = 1, so the exact final colour is written
		// afterwards.
		for (int i = 0; i < renderers.Length; i++) {
			renderers[i].material.SetColor(propertyName, finalColor);
		}
	}

	// Fades the color of a mesh between an initial color and multiple other colors
	static private IEnumerator FadeMeshMultipleColors(Renderer[] renderers, Color initColor, Color[] finalColors, float duration, int propertyName) {
		float timer = Time.time + duration;
		float startTime = Time.time;
		Color[] tempColors = new Color[finalColors.Length];
		for (int i = 0; i < finalColors.Length; i++) {
			tempColors[i] = initColor;
		}
		while (Time.time <= timer) {
			for (int i = 0; i < finalColors.Length; i++) {
				tempColors[i] = Color.Lerp(initColor, finalColors[i], Mathf.InverseLerp(startTime, timer, Time.time));
			}
			for (int i = 0; i < renderers.Length; i++) {
				renderers[i].material.SetColor(propertyName, tempColors[i]);
			}
			yield return null;
		}
		for (int i = 0; i < renderers.Length; i++) {
			renderers[i].material.SetColor(propertyName, finalColors[i]);
		}
	}

	// Fades the color of a mesh between multiple initial color and a final color
	static private IEnumerator FadeMeshMultipleColorsBackwards(Renderer[] renderers, Color[] initColors, Color finalColor, float duration, int propertyID) {
		float timer = Time.time + duration;
		float startTime = Time.time;
		Color[] tempColors = new Color[initColors.Length];
		for (int i = 0; i < initColors.Length; i++) {
			tempColors[i] = initColors[i];
		}
		while (Time.time <= timer) {
			for (int i = 0; i < initColors.Length; i++) {
				tempColors[i] = Color.Lerp(initColors[i], finalColor, Mathf.InverseLerp(startTime, timer, Time.time));
			}
			for (int i = 0; i < renderers.Length; i++) {
				if (renderers[i] != null && renderers[i].material.HasProperty(propertyID)) {
					renderers[i].material.SetColor(propertyID, tempColors[i]);
				}
			}
			yield return null;
		}
		for (int i = 0; i < renderers.Length; i++) {
			if (renderers[i] != null && renderers[i].material.HasProperty(propertyID)) {
				renderers[i].material.SetColor(propertyID, finalColor);
			}
		}
	}

	// Sets an item so that it can't be picked up, and so that other objects can't bounce into it and whatnot
	static private void SetObjectSuspendedState(GameObject gameObject, bool isSuspended) {
		Rigidbody item_body = gameObject.GetComponent<Rigidbody>();
		PickupableItem pickupableItem = gameObject.GetComponent<PickupableItem>();
		if (item_body != null) {
			item_body.isKinematic = isSuspended;
		}
		if (pickupableItem != null) {
			pickupableItem.enabled = !isSuspended;
		}
	}

	/// <summary>
	/// A null array does nothing. Passing true to Play and Stop includes child particle systems.
	/// </summary>
	static private void SetMaterializeEffectsActive(bool active, ParticleSystem[] particleEffects) {
		if (particleEffects == null) {
			return;
		}
		for (int i = 0; i < particleEffects.Length; i++) {
			if (active) {
				particleEffects[i].Play(true);
			}
			else {
				particleEffects[i].Stop(true);
			}
		}
	}


}
