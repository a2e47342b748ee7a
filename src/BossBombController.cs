/*
 * Counts down a bomb that ticks and flashes at intervals given by pulseRateCurve over
 * explosionTimer seconds, then explodes. The explosion hides the bomb, pushes nearby rigidbodies,
 * may kill a player whose head is within the radius on the ground plane, and destroys the object
 * once the effect's duration has passed. Start launches the pulse loop and ManualExplosion cuts it
 * short. explosionRoutine ensures only one explosion runs.
 */
using System.Collections;
using LanlaLin;
using UnityEngine;
using LanlaLin.Audio;


public class BossBombController : MonoBehaviour
{

    /// <summary>
    /// Material colour property faded on the inner mesh for every pulse.
    /// </summary>
    const string ValveStandardEmissiveProperty = "_EmissionColor";

    [Header("References")]
    [SerializeField]
    MeshRenderer meshRenderer;
    [SerializeField]
    MeshRenderer meshInside;
    [SerializeField]
    Collider[] colliders;

    [Header("FX")]
    [SerializeField]
    AudioSourceHelper audioSourceHelper;
    [SerializeField]
    AudioClip bombTick;
    [SerializeField]
    AudioClip bombExplode;
    [SerializeField]
    ParticleSystem explosionFX;
    /// <summary>
    /// Seconds from the pulse loop's start to the automatic explosion; pulse progress is elapsed
    /// time divided by this.
    /// </summary>
    [SerializeField]
    float explosionTimer;
    /// <summary>
    /// Maps progress 0 to 1 onto the gap in seconds between ticks.
    /// </summary>
    [SerializeField]
    AnimationCurve pulseRateCurve;

    Coroutine pulseRoutine;
    Coroutine explosionRoutine;

    float pulseRate;
    Transform cameraTransform;


    [Header("Config")]
    [SerializeField]
    bool explosionKillsPlayer = true;
    [SerializeField]
    float explosionRadius = 2f;
    [SerializeField]
    float explosionForce = 5f;

    void Awake()
    {
        cameraTransform = LanlaLinStorage.Instance.MasterHMDAndInputController.CameraTransform;
    }

    IEnumerator Start()
    {
        pulseRoutine = StartCoroutine(PulseRoutine());
        yield return null;
    }


    public float ExplosionTimer { get { return explosionTimer; } }

    /// <summary>
    /// Repeated calls explode only once. Pulses that have already started keep fading until the
    /// object is destroyed.
    /// </summary>
    public void ManualExplosion()
    {
        Debug.Log("ManualExplosion");
        if (pulseRoutine != null) StopCoroutine(pulseRoutine);
        if (explosionRoutine == null) explosionRoutine = StartCoroutine(DoExplosion());
    }

    /// <summary>
    /// Example: explosionTimer 10 with 4 s elapsed gives progress 0.4. If the curve reads 0.5
    /// there, the bomb ticks and waits 0.5 s plus one frame. The pass that first computes progress
    /// of 1 or more still ticks once before the loop exits.
    /// </summary>
    IEnumerator PulseRoutine()
    {
        float startTime = Time.time;
        float progress = 0;
        float timeBetweenPulses = 0;

        while (progress < 1)
        {
            progress = (Time.time - startTime) / explosionTimer;

            timeBetweenPulses = pulseRateCurve.Evaluate(progress);

            StartCoroutine(VisualPulse(timeBetweenPulses));
            yield return new WaitForSeconds(timeBetweenPulses + Time.deltaTime);
        }

        if (explosionRoutine == null) explosionRoutine = StartCoroutine(DoExplosion());
    }

    /// <summary>
    /// Fades the inner emission from green to clear over the given duration. Color.Lerp clamps, so
    /// a lerp that overshoots 1 on the last frame still gives clear.
    /// </summary>
    IEnumerator VisualPulse(float duration)
    {
        audioSourceHelper.Play(bombTick);

        float startTime = Time.time;
        float lerp = 0;
        while (lerp < 1)
        {
            lerp = (Time.time - startTime) / duration;

            // Reading .material makes the renderer use its own material instance, so this does not
            // change the shared asset.
            meshInside.material.SetColor(ValveStandardEmissiveProperty, Color.Lerp(Color.green, Color.clear, lerp));

            yield return null;
        }
        yield return null;
    }


    /// <summary>
    /// The bomb's own colliders are disabled before OverlapSphere, so they are not pushed by the
    /// blast.
    /// </summary>
    IEnumerator DoExplosion()
    {
        explosionFX.Play(true);
        audioSourceHelper.Play(bombExplode);

        meshRenderer.enabled = false;
        meshInside.enabled = false;

        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = false;
        }

        Collider[] cols = Physics.OverlapSphere(transform.position, explosionRadius);

        for (int i = 0; i < cols.Length; i++)
        {
            // Only colliders with a rigidbody are pushed. A body with several colliders in range
            // is pushed once per collider.
            if (cols[i].attachedRigidbody)
                cols[i].attachedRigidbody.AddExplosionForce(explosionForce, transform.position, explosionRadius );
        }

        //I've chosen to not count heights
        if (explosionKillsPlayer)
        {
            // Example: bomb at (0,0,0) and head at (1,5,1) gives a distance of about 1.41. That is
            // under the default radius of 2, so the player dies despite being 5 units higher.
            Vector2 bombV2Position = new Vector2(transform.position.x, transform.position.z);
            Vector2 headV2Position = new Vector2(cameraTransform.position.x, cameraTransform.position.z);

            float distanceFromHead = Vector2.Distance(bombV2Position, headV2Position);
            if (distanceFromHead < explosionRadius)
            {
                Debug.Log("Player Died To A FinalBoss Bomb!" + transform.name);
                DeathController.Instance.PlayerDeath();
            }
        }

        yield return new WaitForSeconds(explosionFX.duration);

        explosionRoutine = null;
        Destroy(gameObject);
    }

    /// <summary>
    /// An editor Reset fills the array with every collider on this object and its children.
    /// </summary>
    void Reset()
    {
        colliders = GetComponentsInChildren<Collider>();
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, explosionRadius);
    }




}
