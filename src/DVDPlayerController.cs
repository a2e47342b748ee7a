/*
 * Drives a virtual DVD player and TV for choosing a progression stage. Inserting a disc shows a
 * loading screen for a short delay, then the disc's label and TV image. Pressing play either loads
 * the game scene at that disc's stage or, for the first stage, runs a tutorial first. The chosen
 * stage lives in currentProgressionStage, and the tutorial and isLoading flags gate most handlers
 * and lock the eject button until the scene changes.
 */
using LanlaLin;
using LanlaLin.Audio;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DVDPlayerController : MonoBehaviour
{
    [SerializeField] private EjectableAttachablePoint ejectableAttachpoint;
    [SerializeField] private AttachablePoint attachablePoint;
    [SerializeField] private PushableButton playButton;
    [SerializeField] private PushableButton ejectButton;
    [Tooltip("Triggers the Tutorial everytime")]
    [SerializeField] private ProgressionStageData firstProgressionStage;
    /// <summary>
    /// Holds the stage of the disc now in the player; it is set on attach and again after the load
    /// delay, cleared on eject outside the tutorial, and must be non-null before play does
    /// anything.
    /// </summary>
    [SerializeField] private ProgressionStageData currentProgressionStage;
    /// <summary>
    /// Set once a scene load has started; from then on play and disc display are ignored, the eject
    /// button stays locked and the TV audio fades each frame.
    /// </summary>
    bool isLoading = false;
    [SerializeField] Renderer tvRenderer;
    Coroutine playButtonQueue;
    [SerializeField] GameObject[] disks;
    [SerializeField] TextMeshPro TVText1;
    [SerializeField] TextMeshPro TVText2;
    [SerializeField] TextMeshPro PlayerText;
    [SerializeField] Texture2D TVDefault;
    [SerializeField] Texture2D TVTutorialScreen;
    [SerializeField] Texture2D TVLoadingScreen;
    [SerializeField] GameObject TVBouncer;
    [SerializeField] GameObject TVLoadBar;
    [SerializeField] CreditsController creditsController;
    
   


    [SerializeField] GameObject ViveFrebScreen;
    [SerializeField] GameObject OculusSteamVRFrebScreen;
    [SerializeField] GameObject OculusSDKFrebScreen;
    [SerializeField] GameObject buttonConfirmationScreen;

    [SerializeField] AudioSourceHelper TVSound;
    [SerializeField] AudioSourceHelper TVSound2;
    [SerializeField] AudioClip[] Tutorial1;
    [SerializeField] AudioClip Tutorial2;
    [SerializeField] AudioClip musicLoop;
    [SerializeField] AudioClip musicStinger;
    private KeyCode testKey = KeyCode.X;

    TrackedController controller0;
    TrackedController controller1;
    TrackedController activeController;

    bool tutorial;
    float progressBarDuration = 0.8f;

    Coroutine loadDiskRoutine;
    Coroutine tutorialRoutine;

    [SerializeField] float fadeOutDuration = 5f;

    private void OnEnable()
    {
        ejectableAttachpoint.OnItemInserted += DVDInserted;
        ejectableAttachpoint.OnItemStartEjecting += DVDStartedEjecting;
        playButton.OnButtonPushed += OnPlayButtonPushed;
        attachablePoint.OnObjectWasAttached += AttachablePoint_OnObjectWasAttached;
    }

    private void OnDisable()
    {
        ejectableAttachpoint.OnItemInserted -= DVDInserted;
        ejectableAttachpoint.OnItemStartEjecting -= DVDStartedEjecting;
        playButton.OnButtonPushed -= OnPlayButtonPushed;
        attachablePoint.OnObjectWasAttached -= AttachablePoint_OnObjectWasAttached;
    }

    private void Start()
    {
        controller0 = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[0].TrackedController;
        controller1 = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[1].TrackedController;
        activeController = controller0;
    }

    private void Awake()
    {
        // Disc visibility is set once here; after that only the key combo in Update changes it.
        UpdateDisks();
        TVText2.text = string.Empty;
        TVText1.text = string.Empty;
        TVBouncer.SetActive(true);

    }

    /// <summary>
    /// Shows each disc whose stage has been reached, reading that stage from the DVDPrefabIniter on
    /// the first prefab of the disc's AttachablePoint; index 0 is shown regardless of progress.
    /// </summary>
    void UpdateDisks()
    {
        for(int i = 0; i < disks.Length; i++)
        {
            if (ProgressionManager.Instance.IsAtOrPastStage(disks[i].GetComponent<AttachablePoint>().prefabsToPopulateWith[0].GetComponent<DVDPrefabIniter>().progressionStage) || i == 0)
            {
                disks[i].SetActive(true);
            }
            else
            {
                disks[i].SetActive(false);
            }
        }
    }

    private void Update()
    {
        // Lowers the TV volume by a fixed step each frame while a load is pending, so at 0.002 per
        // frame it takes 500 frames to fall from 1 to 0.
        if (isLoading)
        {
            if (!tutorial)
            {
                TVSound.Volume -= 0.002f;

            }
            else
            {
                TVSound.Volume -= 0.0033f;
            }
        }
        // Disabling the button script and making its body kinematic keeps the disc from being
        // ejected during the tutorial or a pending load.
        if (tutorial || isLoading == true)
        {
            ejectButton.enabled = false;
            ejectButton.gameObject.GetComponent<Rigidbody>().isKinematic = true;
        }
        else
        {
            ejectButton.enabled = true;
            ejectButton.gameObject.GetComponent<Rigidbody>().isKinematic = false;
        }
        if (Input.GetKeyDown(KeyCode.A))
        {
            if ((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)))
            {
                if ((Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)))
                {
                    for (int i = 0; i < disks.Length; i++)
                    {
                        disks[i].SetActive(true);
                    }
                }
            }
        }
        // Whichever hand presses its menu button becomes active; controller0 is checked first, so
        // it wins if both press in the same frame.
        if (controller0.GetButtonDown(TrackedController.ControllerButton.Menu) || (Input.GetKey(testKey) && Application.isEditor))
        {
            activeController = controller0;
        }
        else if (controller1.GetButtonDown(TrackedController.ControllerButton.Menu))
        {
            activeController = controller1;
        }
        if (Input.GetKeyDown(testKey) && Application.isEditor || (activeController && activeController.GetButtonDown(TrackedController.ControllerButton.Menu)))
        {
            controller0 = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[0].TrackedController;
            controller1 = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[1].TrackedController;
        }
    }

    /// <summary>
    /// Takes the stage from the attached item at once, so play works even before the load delay
    /// ends; the item must carry a DVDProgressionController.
    /// </summary>
    private void AttachablePoint_OnObjectWasAttached(AttachablePoint _attachablePoint, AttachableItem _attachableItem)
    {
        DVDProgressionController _dvd = _attachableItem.GetComponent<DVDProgressionController>();
        currentProgressionStage = _dvd.ProgressionStageData;
    }

    void DVDInserted(AttachableItem item)
    {
        if(loadDiskRoutine != null)
        {
            StopCoroutine(loadDiskRoutine);
        }
        loadDiskRoutine = StartCoroutine(LoadDisk(item));

    }

    IEnumerator LoadDisk(AttachableItem item)
    {
        if (!tutorial)
        {
            TVLoadBar.SetActive(true);
        }
        TVBouncer.SetActive(false);
        tvRenderer.material.mainTexture = TVLoadingScreen;
        yield return new WaitForSeconds(progressBarDuration);
        DisplayDiskData(item);
    }

    void DisplayDiskData(AttachableItem item)
    {
        
        DVDProgressionController controller = item.GetComponent<DVDProgressionController>();
        // Nothing changes if the item has no DVDProgressionController or the tutorial or a scene
        // load is running, so the loading screen then stays up.
        if (controller != null && !tutorial && isLoading == false)
        {
            currentProgressionStage = controller.ProgressionStageData;
            TVText2.text = controller.ProgressionStageData ? controller.DVDName : string.Empty;
            PlayerText.text = controller.DVDName;
            TVText1.text = "-Paused-";
            tvRenderer.material.mainTexture = controller.TVTexture;
            TVSound.Play();
            TVBouncer.SetActive(false);
            TVLoadBar.SetActive(false);

            if(controller.DVDName == "Credits")
            {
                creditsController.gameObject.SetActive(true);
                creditsController.PlayCredits();
            }
        }
    }

    void DVDStartedEjecting(AttachableItem obj)
    {
        if (!tutorial)
        {
            if (creditsController.gameObject.activeSelf)
            {
                creditsController.StopCredits();
                creditsController.gameObject.SetActive(false);
            }
            currentProgressionStage = null;
            TVText2.text = string.Empty;
            PlayerText.text = "INSERT DISC";
            TVText1.text = string.Empty;
            tvRenderer.material.mainTexture = TVDefault;
            TVSound.Stop();

            TVBouncer.SetActive(true);
            TVLoadBar.SetActive(false);
            // Stopping the pending load keeps a late DisplayDiskData from overwriting the default
            // screen after the disc is out.
            if (loadDiskRoutine != null)
            {
                StopCoroutine(loadDiskRoutine);
            }
            if(playButtonQueue != null)
            {
                StopCoroutine(playButtonQueue);
            }
        }
    }

    void OnPlayButtonPushed(PushableButton obj)
    {
        if (currentProgressionStage != null && !isLoading && !tutorial)
        {
            // Stages are matched by asset name, so the first stage's disc always leads into the
            // tutorial instead of straight to the scene.
            if (currentProgressionStage.name == firstProgressionStage.name)
            {
                tutorial = true;
                StartCoroutine(TutorialTime());
            }
            else
            {
                fadeOutDuration = 2.5f;
                // Starts the fade and scene load and records the chosen stage, then sets
                // isLoading, which blocks further presses and starts the volume fade in Update.
                GlobalStorage.Instance.FadeAndLoadScene("RicksGarage", fadeOutDuration);
                ProgressionManager.Instance.SetStage(currentProgressionStage);
                isLoading = true;
            }
        }
    }

    /// <summary>
    /// Shows a menu-button prompt for the detected hardware and loops narration until that button
    /// or the test key is pressed, then shows a confirmation for 5 s and plays the second clip
    /// before loading the scene.
    /// </summary>
    IEnumerator TutorialTime()
    {
        TVBouncer.SetActive(false);
        TVSound.Stop();
        TVLoadBar.SetActive(false);
        // SteamVR-compatible hardware gets one screen, Oculus Rift gets a screen chosen by the
        // running platform, and anything else only logs an error and shows no prompt.
        VRPlatformHardwareType hardwareType = VRPlatform.GetCurrVRPlatformHardwareType();
        if (hardwareType == VRPlatformHardwareType.SteamVRCompatible)
        {
            ViveFrebScreen.SetActive(true);
        }
        else if (hardwareType == VRPlatformHardwareType.OculusRift)
        {
            VRPlatformTypes platform = VRPlatform.GetCurrVRPlatformType();
            if (platform == VRPlatformTypes.Oculus)
            {
                OculusSDKFrebScreen.SetActive(true);
            }
            else if (platform == VRPlatformTypes.SteamVR)
            {
                OculusSteamVRFrebScreen.SetActive(true);
            }
            else
            {
                Debug.LogError("Unsupported platform detected!");
            }
        }
        else
        {
            Debug.LogError("Unsupported hardware detected!");
        }


        TVText2.text = string.Empty;
        PlayerText.text = "PRESS IT!";
        TVText1.text = string.Empty;
        
        Coroutine tutorialAudioRoutine = StartCoroutine(PlayTutorialAudio());

        while (!Input.GetKeyDown(testKey) && activeController && !activeController.GetButtonDown(TrackedController.ControllerButton.Menu))
        {
            yield return null;
        }

        StopCoroutine(tutorialAudioRoutine);

        TVSound.Stop();
        TVSound2.ApplyVolumeCurve(CommonCurves.InverseEase, 1);
        TVSound.Play(musicStinger);

        ViveFrebScreen.SetActive(false);
        OculusSDKFrebScreen.SetActive(false);
        OculusSteamVRFrebScreen.SetActive(false);

        buttonConfirmationScreen.SetActive(true);
        yield return new WaitForSeconds(5f);

        TVSound2.StopVolumeCurve();
        TVSound2.Loop = false;
        TVSound2.VolumeScale = 1;
        TVSound2.Volume = 1;
        TVSound2.Play(Tutorial2);

        // Starts the load 3 s before the clip ends, so a 20 s clip gives a 17 s wait and the fade
        // overlaps the clip's tail.
        yield return new WaitForSeconds(Tutorial2.length - 3);
        fadeOutDuration = 5f;
        GlobalStorage.Instance.FadeAndLoadScene("RicksGarage", fadeOutDuration);
        ProgressionManager.Instance.SetStage(currentProgressionStage);
        // isLoading is set before tutorial is cleared in the same frame, so Update never sees both
        // false and the eject button stays locked.
        isLoading = true;
        tutorial = false;
    }
    /// <summary>
    /// Starts looping music on TVSound2 and plays each Tutorial1 clip on TVSound in order with 8 s
    /// of silence after it; for example, a 4 s clip is followed by the next one after 12 s.
    /// </summary>
    IEnumerator PlayTutorialAudio()
    {
        TVSound2.Loop = true;
        TVSound2.VolumeScale = 1;
        TVSound2.Play(musicLoop);

        for (int i = 0; i < Tutorial1.Length; i++)
        {
            TVSound.Volume = 1;
            TVSound.Loop = false;
            TVSound.Clip = Tutorial1[i];
            TVSound.Play();
            yield return new WaitForSeconds(Tutorial1[i].length + 8);
        }
    }
}
