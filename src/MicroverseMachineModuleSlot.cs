/*
 * Holds a set of pre-placed module controllers keyed by item data, shows at most one of them, and
 * turns its completion or failure into slot-level events plus light, sound and particle feedback.
 * AddModule fills the cache, while TryLoadModule and ClearModule swap the visible module and its
 * event subscriptions. StartModule launches the module's timer together with a blinking warning
 * countdown, which the completion, failure and DeactivateModule paths stop. Subscriptions to the
 * current module exist only while this component is enabled. SetLightMaterials and SetAudioClips
 * supply the materials and clips used for all feedback.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;

public class MicroverseMachineModuleSlot : MonoBehaviour
{
    /// <summary>
    /// Raised with this slot as the argument after the current module reports completion or
    /// failure, so listeners learn which slot finished, not which module.
    /// </summary>
    public event System.Action<MicroverseMachineModuleSlot> OnModuleComplete;
    public event System.Action<MicroverseMachineModuleSlot> OnModuleFail;

    [SerializeField] private Transform moduleLocation;
    [SerializeField] private MeshRenderer moduleLight;
    [SerializeField] private AudioSourceHelper moduleAudioSource;
    [SerializeField] private ParticleSystem failParticle;
    [SerializeField] private GameObject emptyModuleObject;

    public MicroverseMachineModuleController CurrentModule { get { return currentModule; } }

    /// <summary>
    /// Assigned only through SetLightMaterials and SetAudioClips; until those run, these fields
    /// stay null.
    /// </summary>
    private Material lightOffMaterial;
    private Material lightOnMaterial;

    private AudioClip moduleStartClip;
    private AudioClip moduleFailClip;
    private AudioClip moduleSuccessClip;
    private AudioClip moduleWarningClip;

    private MicroverseMachineModuleController currentModule;

    /// <summary>
    /// Cache of hidden, pre-placed modules keyed by item data; each key maps to one module, and the
    /// first one added for a key is kept.
    /// </summary>
    private Dictionary<WorldItemData, MicroverseMachineModuleController> modules = new Dictionary<WorldItemData, MicroverseMachineModuleController>();

    /// <summary>
    /// Handle of the running CountdownRoutine, or null; kept so completion, failure and
    /// DeactivateModule can stop the blinking early.
    /// </summary>
    private Coroutine warningRoutine = null;

    private void OnEnable()
    {
        if(currentModule != null)
        {
            // Removed first: a module loaded earlier in this same activation is already subscribed.
            currentModule.OnModuleComplete -= ModuleComplete;
            currentModule.OnModuleFail -= ModuleFail;
            currentModule.OnModuleComplete += ModuleComplete;
            currentModule.OnModuleFail += ModuleFail;
        }
    }

    private void OnDisable()
    {
        if(currentModule != null)
        {
            currentModule.OnModuleComplete -= ModuleComplete;
            currentModule.OnModuleFail -= ModuleFail;
        }
    }

    private void ModuleComplete(MicroverseMachineModuleController module)
    {
        if(OnModuleComplete != null)
        {
            OnModuleComplete(this);
        }

        moduleLight.material = lightOffMaterial;

        AudioManager.Instance.Play(moduleSuccessClip, moduleAudioSource.transform.position);

        StopCoroutine(warningRoutine);
        warningRoutine = null;
    }

    private void ModuleFail(MicroverseMachineModuleController module)
    {
        if(OnModuleFail != null)
        {
            OnModuleFail(this);
        }

        failParticle.Play();

        moduleLight.material = lightOffMaterial;

        AudioManager.Instance.Play(moduleFailClip, moduleAudioSource.transform.position);

        StopCoroutine(warningRoutine);
        warningRoutine = null;
    }

    public void SetLightMaterials(Material offMaterial, Material onMaterial)
    {
        lightOffMaterial = offMaterial;
        lightOnMaterial = onMaterial;
    }

    public void SetAudioClips(AudioClip startClip, AudioClip failClip, AudioClip successClip, AudioClip warningClip)
    {
        moduleStartClip = startClip;
        moduleFailClip = failClip;
        moduleSuccessClip = successClip;
        moduleWarningClip = warningClip;
    }

    /// <summary>
    /// Adds a module to the cache
    /// </summary>
    /// <param name="widKey"></param>
    /// <param name="module"></param>
    public void AddModule(WorldItemData widKey, MicroverseMachineModuleController module)
    {
        // A repeated key returns here, so the module passed with it is neither moved, parented nor
        // hidden.
        if(modules.ContainsKey(widKey))
        {
            return;
        }

        // Placed at the slot's mount point and parented here, then hidden until TryLoadModule
        // shows it.
        module.transform.position = moduleLocation.position;
        module.transform.rotation = moduleLocation.rotation;
        module.transform.parent = transform;
        module.gameObject.SetActive(false);
        modules.Add(widKey, module);
    }

    /// <summary>
    /// Returns true if we set the current module succesfully
    /// </summary>
    /// <param name="widKey"></param>
    /// <returns></returns>
    public bool TryLoadModule(WorldItemData widKey)
    {
        MicroverseMachineModuleController module;

        if(modules.TryGetValue(widKey, out module))
        {
            // Reloading the module already shown changes nothing and still reports success.
            if(module != currentModule)
            {
                ClearModule();

                emptyModuleObject.SetActive(false);
                currentModule = module;
                // While this component is disabled, subscribing is left to OnEnable, so handlers
                // are attached only while it is active.
                if(isActiveAndEnabled)
                {
                    currentModule.OnModuleComplete += ModuleComplete;
                    currentModule.OnModuleFail += ModuleFail;
                }
                currentModule.gameObject.SetActive(true);
            }

            return true;
        }

        // On a cache miss the empty placeholder is shown and currentModule is left unchanged.
        emptyModuleObject.SetActive(true);

        return false;
    }

    public void ClearModule()
    {
        if(currentModule != null)
        {
            // Handlers are detached before the module is hidden, so a cleared module no longer
            // drives this slot's events.
            currentModule.OnModuleComplete -= ModuleComplete;
            currentModule.OnModuleFail -= ModuleFail;
            currentModule.gameObject.SetActive(false);
        }

        emptyModuleObject.SetActive(true);
        currentModule = null;
    }

    public void StartModule(float timer)
    {
        // Does nothing without a loaded module; otherwise the same timer drives both the module
        // and the warning countdown.
        if(currentModule != null)
        {
            currentModule.StartModule(timer);
            moduleLight.material = lightOnMaterial;
            moduleAudioSource.Clip = moduleStartClip;
            moduleAudioSource.Play();

            warningRoutine = StartCoroutine(CountdownRoutine(timer));
        }
    }

    public void DeactivateModule()
    {
        if(currentModule != null)
        {
            currentModule.SetModuleInactive();
        }

        if(warningRoutine != null)
        {
            StopCoroutine(warningRoutine);
            warningRoutine = null;
        }
        
        moduleLight.material = lightOffMaterial;
    }

    /// <summary>
    /// Worked example for timer 5: the first loop burns frame time until the value is at most 2.5
    /// (say 2.49). Slow blinks of 0.4 s then take it to 2.09, 1.69, 1.29 and 0.89, for four
    /// warnings. Fast blinks of 0.2 s take it to 0.69, 0.49, 0.29, 0.09 and -0.11, for five more.
    /// Each iteration's extra frame wait is not subtracted, so the blinking runs slightly longer
    /// than the timer.
    /// </summary>
    private System.Collections.IEnumerator CountdownRoutine(float timer)
    {
        while(timer > 2.5f)
        {
            timer -= Time.deltaTime;
            yield return null;
        }

        while(timer > 1)
        {
            moduleLight.material = lightOffMaterial;
            yield return new WaitForSeconds(0.2f);
            moduleLight.material = lightOnMaterial;
            moduleAudioSource.Play(moduleWarningClip);
            yield return new WaitForSeconds(0.2f);
            timer -= 0.4f;
            yield return null;
        }

        while(timer > 0)
        {
            moduleLight.material = lightOffMaterial;
            yield return new WaitForSeconds(0.1f);
            moduleLight.material = lightOnMaterial;
            moduleAudioSource.Play(moduleWarningClip);
            yield return new WaitForSeconds(0.1f);
            timer -= 0.2f;
            yield return null;
        }
    }
}
