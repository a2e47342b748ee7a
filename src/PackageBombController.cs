/*
 * A package that opens a flap once all its attach points are emptied, and that arms when its
 * button is pushed. Attach and detach events from the points move one shared counter. The arm
 * button starts a looping tick sound and a countdown that Update uses to redraw a four-glyph
 * display. Explode, when run, pushes nearby rigidbodies outward except hand and head bodies,
 * switches off this object's collider and destroys the object five seconds later.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class PackageBombController : MonoBehaviour
{
    /// <summary>
    /// Seconds between display redraws while armed; also the delay before the first redraw after
    /// arming.
    /// </summary>
    [SerializeField] private float clockUpdateFrequency = 1f;
    [SerializeField] private float explosiveForce = 10f;
    [SerializeField] private float explosionRadius = 5f;
    [SerializeField] private float upwardsModifier = 5f;

    [SerializeField] private Animator flapAnimator;
    [SerializeField] private AttachablePoint[] attachPoints;
    [SerializeField] private PushableButton armButton;
    [SerializeField] private TMPro.TextMeshPro textMesh;
    [SerializeField] private TextAsset iconText;
    [SerializeField] private TMPro.TMP_FontAsset wordFont;
    [SerializeField] private TMPro.TMP_FontAsset iconFont;
    [SerializeField] private AudioSourceHelper bombLorvevelAudioSource;
    [SerializeField] private AudioClip flapSound;
    [SerializeField] private AudioClip clockTickClip;

    /// <summary>
    /// Countdown in seconds to the next redraw; it only runs while isArmed is true.
    /// </summary>
    private float fuseClockUpdate = 0f;

    /// <summary>
    /// Each detach adds one and each attach takes one away, with no floor, so the count tracks the
    /// net number of emptied points.
    /// </summary>
    private int detachCount = 0;
    private bool isArmed;
    /// <summary>
    /// The glyph characters read from iconText in Awake; Update draws its random picks from this
    /// string.
    /// </summary>
    private string iconMap;

    private void Awake()
    {
        iconMap = iconText.text;
    }

    private void OnEnable()
    {
        // Each subscription here is removed in OnDisable, so a disabled bomb ignores its points
        // and button.
        for (int i = 0; i < attachPoints.Length; i++)
        {
            attachPoints[i].OnObjectWasDetached += OnDetach;
            attachPoints[i].OnObjectWasAttached += OnAttach;
        }

        armButton.OnButtonPushed += OnButtonPushed;
    }

    private void OnDisable()
    {
        for (int i = 0; i < attachPoints.Length; i++)
        {
            attachPoints[i].OnObjectWasDetached -= OnDetach;
            attachPoints[i].OnObjectWasAttached -= OnAttach;
        }

        armButton.OnButtonPushed -= OnButtonPushed;
    }

    private void Update()
    {
        if (isArmed == false)
        {
            return;
        }

        // On a reset the overshoot is dropped rather than carried, so at 60 fps with a period of 1
        // the text changes about every 61 frames.
        fuseClockUpdate -= Time.deltaTime;

        if (fuseClockUpdate < 0)
        {
            fuseClockUpdate = clockUpdateFrequency;

            // Four independent picks with repeats allowed; a map of 10 glyphs gives 10^4 possible
            // readouts.
            textMesh.text = string.Format("{0}{1}{2}{3}", iconMap[Random.Range(0, iconMap.Length)], iconMap[Random.Range(0, iconMap.Length)], iconMap[Random.Range(0, iconMap.Length)], iconMap[Random.Range(0, iconMap.Length)]);
        }
    }

    private void Explode()
    {
        // Disarming first stops Update from overwriting the text once the word font is set.
        isArmed = false;
        
        textMesh.fontSize = 33;
        textMesh.font = wordFont;

        // All colliders within explosionRadius are gathered, and colliders on the bomb's own
        // GameObject are skipped below.
        Collider[] colliders = Physics.OverlapSphere(transform.position, explosionRadius);

        foreach (Collider c in colliders)
        {
            if (c.attachedRigidbody != null && c.gameObject != gameObject)
            {
                // Rigidbodies carrying a HandController or a HeadController get no force.
                if (c.attachedRigidbody.GetComponent<HandController>())
                    continue;

                if (c.attachedRigidbody.GetComponent < HeadController>())
                    continue;

                // The loop runs per collider, so a rigidbody with two colliders in range gets the
                // impulse twice; force fades with distance out to explosionRadius.
                c.attachedRigidbody.AddExplosionForce(explosiveForce, transform.position, explosionRadius, upwardsModifier, ForceMode.Impulse);

            }
        }


        // Only the first Collider on this object is switched off; Despawn runs five seconds later.
        GetComponent<Collider>().enabled = false;
        TimeManager.Invoke(Despawn, 5);
        
    }

    private void Despawn()
    {
        Destroy(gameObject);
    }

    private void OnButtonPushed(PushableButton button)
    {
        // The countdown starts at a full period, so the first redraw comes clockUpdateFrequency
        // seconds after the push.
        fuseClockUpdate = clockUpdateFrequency;
        isArmed = true;

        textMesh.fontSize = 36;
        textMesh.font = iconFont;

        if (clockTickClip != null)
        {
            bombLorvevelAudioSource.Clip = clockTickClip;
            bombLorvevelAudioSource.UnityAudioSource.loop = true;
            bombLorvevelAudioSource.Play();
        }
    }

    private void OnDetach(AttachablePoint point, AttachableItem item)
    {
        detachCount++;

        // With three attach points, the third net detach opens the flap; a re-attach followed by
        // another detach triggers it again.
        if (detachCount >= attachPoints.Length)
        {
            flapAnimator.SetTrigger("Open");

            if (flapSound != null)
            {
                bombLorvevelAudioSource.Clip = flapSound;
                bombLorvevelAudioSource.UnityAudioSource.loop = false;
                bombLorvevelAudioSource.Play();
            }
        }
    }

    private void OnAttach(AttachablePoint point, AttachableItem item)
    {
        detachCount--;
    }

}
