/*
 * Drives a two-part arcade cabinet. The game screen summarises the life outcome stored in brain
 * variables, and the prize machine turns earned spins into dispensed prizes.
 * SetSpinnerReadyToDispense is the entry point when a run ends: it writes the status rows, banks
 * one spin and may refill the helmet attach point. Pulling the lever spends a spin and runs
 * SpinnerSequence, whose coroutine handle also blocks further pulls until DispensePrize finishes.
 * The isSmallMachine flag, set once in Start, chooses between the message screen and ticket feed
 * or the screen fade, helmet text and pull-handle prompt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

using TMPro;

public class TroyMachineController : MonoBehaviour {

    /// <summary>
    /// Job options in priority order. GetRole picks the first entry whose variable is true, so list
    /// order decides which job shows when several are set.
    /// </summary>
    [System.Serializable]
    public class TroyJobData { 

        [SerializeField]
        private List<TroyVariableData> firstJobs;
        [SerializeField]
        private List<TroyVariableData> secondJobs;

        public List<TroyVariableData> FirstJobs {
            get { return firstJobs; }
        }

        public List<TroyVariableData> SecondJobs {
            get { return secondJobs; }
        }

        /// <summary>
        /// Name of the boolean brain variable that WasJailedBecauseOfFirstJob reads by name on
        /// every call. Nothing is cached, so the result follows the current brain state.
        /// </summary>
        [SerializeField]
        private string jailedBecauseOfFirstJobVariableName;

        public bool WasJailedBecauseOfFirstJob() {
            return LanlaLin.Brain.BrainManager.Instance.VariableListStatus.VariableStatuses[jailedBecauseOfFirstJobVariableName].GetBoolValue();
        }

    }

    /// <summary>
    /// Child outcome flags. UpdateGameScreenData asks DroppedChild only when HadChild is false. A
    /// true answer there counts as a jail outcome and suppresses the second job.
    /// </summary>
    [System.Serializable]
    public class TroyChildData {

        [SerializeField]
        private string hadChildBrainVariableName;

        public bool HadChild() {
            return LanlaLin.Brain.BrainManager.Instance.VariableListStatus.VariableStatuses[hadChildBrainVariableName].GetBoolValue();
        }

        [SerializeField]
        private string droppedChildBrainVariableName;

        public bool DroppedChild() { 
            return LanlaLin.Brain.BrainManager.Instance.VariableListStatus.VariableStatuses[droppedChildBrainVariableName].GetBoolValue();
        }
    }

    /// <summary>
    /// Row templates for statusDisplays. {0} is filled with a role name, YES or NO, or the kid
    /// count.
    /// </summary>
    private const string STUDENT_TYPE = "Student Type: {0}";
    private const string WAS_COOL = "Was Cool: {0}";
    private const string FIRST_JOB = "1st Job: {0}";
    private const string SECOND_JOB = "2nd Job: {0}";
    private const string NUM_KIDS = "# of Kids: {0}";


    /// <summary>
    /// Pairs a boolean brain variable with the label shown on screen. GetStatus looks the variable
    /// up by name each time it is called.
    /// </summary>
    [System.Serializable]
    public class TroyVariableData {

        [SerializeField]
        private string brainVariableName;
        [SerializeField]
        private string customName;

       
        public string Name {
            get { return customName; }
        }

        public bool GetStatus() {
            return LanlaLin.Brain.BrainManager.Instance.VariableListStatus.VariableStatuses[brainVariableName].GetBoolValue();
        }
    }

    /// <summary>
    /// Inspector-configured lookup set for the whole game summary. The controller reads it only
    /// through Data.
    /// </summary>
    [System.Serializable]
    public class TroyGameData {

        [SerializeField]
        private List<TroyVariableData> schoolRoles;

        [SerializeField]
        private TroyVariableData popularityBrainVariable;

        [SerializeField]
        private TroyJobData jobData;

        [SerializeField]
        private TroyChildData childData;

        public List<TroyVariableData> SchoolRoles {
            get { return schoolRoles; }
        }

        public TroyJobData JobData {
            get { return jobData; }
        }

        public TroyChildData ChildData {
            get { return childData; }
        }

        /// <summary>
        /// Reads the popularity flag. When it is false, the screen shows the Loser label instead of
        /// the matched school role.
        /// </summary>
        public bool wasPopularInSchool() {
            return popularityBrainVariable.GetStatus();
        }
    }

    private const string UNCOOL = "Loser";
    private const string YES = "Yes";
    private const string NO = "No";
    private const string EMPTY_STRING = "";

    [SerializeField]
    [Header("Troy Game")]
    private UniqueObjectData troyUniqueObjectData;
    [SerializeField]
    private AttachablePoint helmetAttachPoint;
    [SerializeField]
    private UniqueObjectData troyHelmetObjectData;
    [SerializeField]
    private TroyGameData troyGameData;
    public TroyGameData Data {
        get { return troyGameData; }
    }

    /// <summary>
    /// True when the play space is narrower than 3 m. It is decided once in Start and never reset.
    /// </summary>
    [Header("Game Machine Parts")]
    private bool isSmallMachine = false;

    /// <summary>
    /// These renderers fade out while a small machine spins, then fade back to their starting
    /// alphas.
    /// </summary>
    [SerializeField]
    private MeshRenderer[] screenMeshRenderersToFade;
    [SerializeField]
    private float smallMachineScreenFadeTime;
    [SerializeField]
    private GameObject displayScreen;
    [SerializeField]
    private GameObject startInstructions;

    [SerializeField]
    private TextMeshPro ageDisplay;
    /// <summary>
    /// Shows the years value. altAgeText shows months for the quit-early case.
    /// </summary>
    private string ageText = "{0} years";
    private string altAgeText = "{0} months";
    [SerializeField]
    private TextMeshPro[] statusDisplays;

    [Header("Prize Machine Parts")]


    [SerializeField]
    private SpinnerSelector spinner;
    /// <summary>
    /// Earned, unspent spins. Mathf.Clamp keeps the count in 0..10 on every change, so a spin added
    /// at 10 is lost.
    /// </summary>
    [Range(0,10)]
    private int numberOfSpins = 0;
    public int NumberOfSpins {
        get { return numberOfSpins; }
    }
    [SerializeField]
    private GrabbableHinge spinnerLever;
    public GrabbableHinge SpinnerLever {
        get { return spinnerLever; }
    }
    /// <summary>
    /// Non-null while a spin-and-dispense runs. The lever handler ignores pulls until
    /// SpinnerSequence clears it, and IsDispensingPrize reports it.
    /// </summary>
    private Coroutine spinnerSequence = null;
    /// <summary>
    /// Non-null while the blink message runs. Repeated empty pulls replay the error sound but start
    /// only one blink loop.
    /// </summary>
    private Coroutine errorSequence = null;
    [SerializeField]
    private TMPro.TextMeshPro messageScreen;
    [SerializeField]
    private TMPro.TextMeshPro helmetText;
    /// <summary>
    /// Number of one-second blink cycles, each 0.5 s red and 0.5 s clear. A value of 5 blinks for
    /// about 5 s.
    /// </summary>
    [Range(0,30)]
    [SerializeField]
    private int secondsToDisplayError = 5;
    [SerializeField]
    private GameObject pullHandleText;
    [SerializeField]
    [Multiline]
    private string defaultMessage;
    [SerializeField]
    [Multiline]
    private string playCountMessage;
    [Multiline]
    [SerializeField]
    private string errorMessage;

    [Header("Tickets")]
    [SerializeField]
    private UVScroll ticketUVScroll;
    [SerializeField]
    private float secondsToScrollTickets = 3f;
    [Header("Prizes")]
    [SerializeField]
    private Transform dispensePoint;
    [SerializeField]
    private PackageDeliveryTeleportSystem deliverSystem;
    /// <summary>
    /// Indexed directly by the spinner's SelectedFace, so it needs an entry for every face the
    /// spinner can land on.
    /// </summary>
    [SerializeField]
    private GameObject[] prizes = new GameObject[8];
    /// <summary>
    /// Given on the very first dispense, unless the cassette rule takes precedence.
    /// </summary>
    [SerializeField]
    private GameObject guaranteedFirstPrize;
    /// <summary>
    /// Handed out once, on the first dispense after the progression index reaches 10.
    /// </summary>
    [SerializeField]
    private GameObject cassetteTape;
    [SerializeField]
    private float pauseBetweenDings = 0.25f;
    [Header("Audio")]
    [SerializeField]
    private Transform gameMachineSoundPosition;
    [SerializeField]
    private Transform prizeMachineSoundPosition;
    [SerializeField]
    private AudioClip errorSound;
    [SerializeField]
    private AudioClip gameCompleteSound;
    [SerializeField]
    private AudioSourceHelper ticketFeedAudio;
    [SerializeField]
    private AudioClip wonPrizeSound;

    /// <summary>
    /// Source of AgeYears and AgeMonths for the age display. Start looks it up through
    /// troyUniqueObjectData.
    /// </summary>
    private BrainControlledModule_TroyManager troyGameManager;
    private bool isFirstSpin = true;
    private bool hasSpawnedCassetteTape = false;

    /// <summary>
    /// Start instructions stay visible until UpdateGameScreenData swaps in the status screen.
    /// </summary>
    private void Start() {
        startInstructions.SetActive(true);
        displayScreen.SetActive(false);
        troyGameManager = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<BrainControlledModule_TroyManager>(troyUniqueObjectData);
        // Room size is read only when a room configuration is active. Otherwise the machine stays
        // in large mode.
        if (LanlaLin.PlaySpaceCustomizer.Room.hasActiveConfiguration) {
            if (LanlaLin.PlaySpaceCustomizer.Room.activeRoom.activeLayout.config.sizeInMeters.x < 3f) {
                isSmallMachine = true;
            }
        }
    }

    private bool isReadyToDispenseItem {
        get { return numberOfSpins > 0; }
    }

    /// <summary>
    /// The lever subscription follows the enable state, so a disabled machine ignores pulls.
    /// </summary>
    private void OnEnable() {
        spinnerLever.OnHingeActivated += SpinnerLever_OnHingeActivated;
    }

    private void OnDisable() {
        spinnerLever.OnHingeActivated -= SpinnerLever_OnHingeActivated;
    }

    public bool IsDispensingPrize {
        get { return spinnerSequence != null; }
    }

    /// <summary>
    /// With a spin banked, a pull spends it and starts the spin. With none, it plays the error
    /// sound and blinks the error message. Pulls during a running spin are dropped entirely.
    /// </summary>
    private void SpinnerLever_OnHingeActivated(GrabbableHinge obj) {
        if (spinnerSequence == null) {
            if (isReadyToDispenseItem) {
                // Example: with 2 spins banked this leaves 1, so the large screen shows the
                // play-count message with 1. With 1 banked it leaves 0, and the default message
                // returns.
                numberOfSpins = Mathf.Clamp(numberOfSpins - 1, 0, 10);

                if(!isSmallMachine) {

                   if (isReadyToDispenseItem) {
                        messageScreen.text = string.Format(playCountMessage, numberOfSpins);
                    } 
                    else {
                        messageScreen.text = defaultMessage;
                        messageScreen.UpdateVertexData();
                    }
                    // Cuts off any ticket feed still running from AddSpinToPrizeMachine. That
                    // coroutine later calls StopScrollingTickets again.
                    StopScrollingTickets();
                }

                // On small machines the screen fades during the spin, and the pull prompt stays
                // hidden until another spin is added.
                if (isSmallMachine) {
                    StartCoroutine(FadeSmallMachineScreen());
                    pullHandleText.SetActive(false);
                }

                
                
                // Storing the handle here is what makes the spinnerSequence check above reject
                // pulls until the sequence ends.
                spinnerSequence = StartCoroutine(SpinnerSequence());
                AudioManager.Instance.Play(wonPrizeSound, prizeMachineSoundPosition);
                WorldEventsManager.Instance.EventOccurredSingleItem(obj.Grabbable.InteractableItem.WorldItemData, "ACTIVATED");
            } 
            else {
                AudioManager.Instance.Play(errorSound, prizeMachineSoundPosition);
                // Only one blink loop runs at a time. A second loop would capture the first loop's
                // red or clear colour as the one to restore.
                if (errorSequence == null) {
                    errorSequence = StartCoroutine(ShowErrorMessage());
                }
            }
        }
    }

    /// <summary>
    /// Fades the screen renderers out, then waits for the spinner to stop plus 3 s. It then fades
    /// them back to their original alphas and re-shows displayScreen.
    /// </summary>
    private IEnumerator FadeSmallMachineScreen() {
    
        displayScreen.SetActive(false);
        // Original alphas are captured first so the fade-in has a target. Renderer.material gives
        // each renderer its own material instance, so the shared asset is not changed.
        List<float> cachedAlphas = new List<float>();
        for(int i = 0; i < screenMeshRenderersToFade.Length; i++) {
            cachedAlphas.Add(screenMeshRenderersToFade[i].material.color.a);
        }

        float time = 0;
        while (time < smallMachineScreenFadeTime) {
            for (int i = 0; i < screenMeshRenderersToFade.Length; i++) {
                Material m = screenMeshRenderersToFade[i].material;
                // Each frame lerps from the current, already faded alpha toward 0. The fade
                // therefore eases out instead of falling linearly.
                screenMeshRenderersToFade[i].material.color = new Color(m.color.r, m.color.g, m.color.b, Mathf.Lerp(m.color.a, 0, time / smallMachineScreenFadeTime));
            }
            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
        }
        
        // Keeps the screen hidden for the whole spin, however long it runs.
        while(spinner.IsSpinning) {
            yield return null;
        }

        yield return new WaitForSeconds(3f);

        time = 0;
        while (time < smallMachineScreenFadeTime) {
            for (int i = 0; i < screenMeshRenderersToFade.Length; i++) {
                Material m = screenMeshRenderersToFade[i].material;
                // The fade-in lerps from 0 to the cached alpha by elapsed fraction. For example,
                // halfway through with a cached 0.8 gives 0.4.
                screenMeshRenderersToFade[i].material.color = new Color(m.color.r, m.color.g, m.color.b, Mathf.Lerp(0, cachedAlphas[i], time / smallMachineScreenFadeTime));
            }
            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
        }

        displayScreen.SetActive(true);
    }

    /// <summary>
    /// Runs the spin to completion and plays three dings pauseBetweenDings apart. It then waits on
    /// delivery before clearing spinnerSequence.
    /// </summary>
    private IEnumerator SpinnerSequence() {
        yield return spinner.SpinAsync();        
        // Read after SpinAsync finishes, so it is the face the spinner settled on.
        int winner = spinner.SelectedFace;        
        AudioManager.Instance.Play(gameCompleteSound, prizeMachineSoundPosition);        
        yield return new WaitForSeconds(pauseBetweenDings);
        AudioManager.Instance.Play(gameCompleteSound, prizeMachineSoundPosition);        
        yield return new WaitForSeconds(pauseBetweenDings);        
        AudioManager.Instance.Play(gameCompleteSound, prizeMachineSoundPosition);
        yield return new WaitForSeconds(pauseBetweenDings);
        // Waiting on the delivery coroutine keeps IsDispensingPrize true until the prize is handed
        // over.
        yield return DispensePrize(winner);        
        spinnerSequence = null;
    }

    /// <summary>
    /// Prize precedence: the cassette tape first, then the guaranteed first prize, then
    /// prizes[prizeNumber]. Example: if the first spin happens at progression index 12, the
    /// cassette wins and isFirstSpin is still cleared. The guaranteed prize is then not given on a
    /// later spin.
    /// </summary>
    private Coroutine DispensePrize(int prizeNumber) {
        GameObject prize = null;
        if (isFirstSpin) {
            prize = guaranteedFirstPrize;
            isFirstSpin = false;
        }

        if (!hasSpawnedCassetteTape && ProgressionManager.Instance.CurrentProgressionIndex >= 10) {
            prize = cassetteTape;
            hasSpawnedCassetteTape = true;
        }

        if (prize == null)
            prize = prizes[prizeNumber];

        // Returns the delivery system's coroutine so SpinnerSequence can yield on it.
        return deliverSystem.DeliverItem(prize, true);
    }

    /// <summary>
    /// Blinks the error text in red on the display this machine size uses, then restores that
    /// display.
    /// </summary>
    private IEnumerator ShowErrorMessage() {
        if(isSmallMachine) {
            Color storedColor = helmetText.color;
            string helmetTextOld = helmetText.text;

            helmetText.text = errorMessage;
            for (int i = 0; i < secondsToDisplayError; i ++ ) {
                helmetText.color = Color.red;
                helmetText.UpdateVertexData();

                yield return new WaitForSeconds(0.5f);

                helmetText.color = Color.clear;
                helmetText.UpdateVertexData();
                yield return new WaitForSeconds(0.5f);
            }
            // The helmet text is put back as it was. The large screen instead returns to
            // defaultMessage, dropping any play-count text.
            helmetText.text = helmetTextOld;
            helmetText.color = storedColor;
            helmetText.UpdateVertexData();

        }
        else {
            Color storedColor = messageScreen.color;
            messageScreen.text = errorMessage;
            for (int i = 0; i < secondsToDisplayError; i++) {
                messageScreen.color = Color.red;
                messageScreen.UpdateVertexData();

                yield return new WaitForSeconds(0.5f);

                messageScreen.color = Color.clear;
                messageScreen.UpdateVertexData();
                yield return new WaitForSeconds(0.5f);
            }
            messageScreen.text = defaultMessage;
            messageScreen.color = storedColor;
            messageScreen.UpdateVertexData();
        }
        // Clearing the handle lets the next empty pull start a new blink.
        errorSequence = null;
    }

    /// <summary>
    /// Called when a run finishes. It writes the summary, banks a spin, then refills the helmet
    /// point. The refill happens only if the helmet is neither attached nor anywhere in the scene,
    /// so this call adds no second helmet.
    /// </summary>
    public void SetSpinnerReadyToDispense() {
        UpdateGameScreenData();
        AddSpinToPrizeMachine();
        if(helmetAttachPoint != null) {


            if (helmetAttachPoint.NumAttachedItems > 0) {
                Debug.Log("Finished Troy, and the helmet was already on the attachPoint", gameObject);
                return;
            } else if(UniqueObjectManager.Instance.UniqueObjectExists(troyHelmetObjectData)) {
                Debug.Log("Finished Troy, the helmet was not on the attachPoint, but it is in the scene, so not refilling the point.", gameObject);
                return;
            }
            else {
                Debug.Log("Finished Troy, no helmet was on the attachPoint and none existed in the scene, refilling now.", gameObject);

                helmetAttachPoint.RefillOneItem();
            }
       }
    }
    /// <summary>
    /// Also callable from the component's inspector context menu.
    /// </summary>
    [ContextMenu("Add Spin to Prize Machine")]
    private void AddSpinToPrizeMachine() {
        AudioManager.Instance.Play(gameCompleteSound, gameMachineSoundPosition);
        numberOfSpins = Mathf.Clamp(numberOfSpins + 1, 0, 10);

        if(!isSmallMachine) {
            messageScreen.text = string.Format(playCountMessage, numberOfSpins);
            messageScreen.UpdateVertexData();
            // Large machines feed tickets for secondsToScrollTickets with the feed sound looping.
            // Small machines only show the pull-handle prompt.
            StartCoroutine(ScrollTickets());
        }
        else { 
            pullHandleText.SetActive(true);
        }
    }

    private IEnumerator ScrollTickets() {
        ticketUVScroll.enabled = true;
        ticketFeedAudio.Loop = true;
        ticketFeedAudio.Play();
        
        yield return new WaitForSeconds(secondsToScrollTickets);
        StopScrollingTickets();
    }

    /// <summary>
    /// The lever handler also uses this to end the feed early.
    /// </summary>
    private void StopScrollingTickets() {
        ticketFeedAudio.Stop();
        ticketFeedAudio.Loop = false;
        ticketUVScroll.enabled = false;
    }

    /// <summary>
    /// With a first job, this writes school, first job, an optional second job, the kid count and
    /// an optional achievement. With no school role and no job, it writes the speedrun summary. A
    /// school role without a first job matches neither branch, so the rows keep their old text,
    /// though the screen is still shown.
    /// </summary>
    public void UpdateGameScreenData() {

        TroyVariableData schoolRole = GetRole(Data.SchoolRoles);
        TroyVariableData firstJob = GetRole(Data.JobData.FirstJobs);
        TroyVariableData secondJob = null;
        

        // The second job appears only when there were no kids and the child was not dropped.
        // Dropping the child instead earns the Jail Bird achievement.
        if (firstJob != null) {
            bool hadKids = Data.ChildData.HadChild();
            bool wasAJailBird = Data.JobData.WasJailedBecauseOfFirstJob();
            if (hadKids == false) {
                // show second job
                if(Data.ChildData.DroppedChild()) {
                    wasAJailBird = true;                    
                }
                else {
                    secondJob = GetRole(Data.JobData.SecondJobs);
                }
            }

            
            ageDisplay.text = string.Format(ageText, troyGameManager.AgeYears, troyGameManager.AgeMonths);
            ageDisplay.UpdateVertexData();


            // Up to six rows can be written: two school rows, the first job, an optional second
            // job, kids and an optional achievement. Only the achievement is checked against the
            // array length, so five rows cover every other case.
            if (statusDisplays.Length < 5) {
                Debug.LogError("There must be at least 5 TextMeshPro Objects available to write to on the TroyMachine", this.gameObject);
                return;
            }
            else {
                // displayIndex advances after each written row. Optional rows therefore shift the
                // rows below them up instead of leaving gaps.
                int displayIndex = 0;
                // school
                if (Data.wasPopularInSchool()) {
                    statusDisplays[displayIndex].text = string.Format(STUDENT_TYPE, schoolRole.Name);
                    statusDisplays[displayIndex++].UpdateVertexData();

                    statusDisplays[displayIndex].text = string.Format(WAS_COOL, YES);
                    statusDisplays[displayIndex++].UpdateVertexData();
                }
                else {
                    statusDisplays[displayIndex].text = string.Format(STUDENT_TYPE, UNCOOL);
                    statusDisplays[displayIndex++].UpdateVertexData();

                    statusDisplays[displayIndex].text = string.Format(WAS_COOL, NO);
                    statusDisplays[displayIndex++].UpdateVertexData();
                }
                // first Job
                statusDisplays[displayIndex].text = string.Format(FIRST_JOB, firstJob.Name);
                statusDisplays[displayIndex++].UpdateVertexData();
                // second job
                if (secondJob != null) {
                    statusDisplays[displayIndex].text = string.Format(SECOND_JOB, secondJob.Name);
                    statusDisplays[displayIndex++].UpdateVertexData();
                }

                // num kids
                int numKids = (hadKids) ? 1 : 0;
                // The kid count is only ever 0 or 1, taken from HadChild.
                statusDisplays[displayIndex].text = string.Format(NUM_KIDS, numKids);
                statusDisplays[displayIndex++].UpdateVertexData();

                // achievements :D
                if(wasAJailBird && displayIndex < statusDisplays.Length) {
                    // Example: popular, no kids, a second job and jailed needs six rows. With
                    // exactly five displays, the achievement is dropped.
                    statusDisplays[displayIndex].text = "ACHIEVEMENT: Jail Bird";
                    statusDisplays[displayIndex++].UpdateVertexData();
                }

                // Clears leftover rows from an earlier write.
                while(displayIndex < statusDisplays.Length) {
                    statusDisplays[displayIndex].text = string.Empty;
                    statusDisplays[displayIndex++].UpdateVertexData();
                }
            }
        }
        else if (schoolRole == null) { // didn't progress through any games, just quit
            
            // The player quit before any school role, so age is shown in months only.
            ageDisplay.text = string.Format(altAgeText, troyGameManager.AgeMonths);
            ageDisplay.UpdateVertexData();


            if (statusDisplays.Length < 3) {
                Debug.LogError("There must be at least 3 TextMeshPro Objects available to write to on the TroyMachine", this.gameObject);
                return;
            }
            else {
                // Writes exactly three fixed rows: no student type, the dumb flag and the speedrun
                // achievement.
                int displayIndex = 0;
                // school
                statusDisplays[displayIndex].text = string.Format(STUDENT_TYPE, "None");
                statusDisplays[displayIndex++].UpdateVertexData();

                statusDisplays[displayIndex].text = string.Format("Was dumb: {0}", YES);
                statusDisplays[displayIndex++].UpdateVertexData();
                
                // achievements :D
                statusDisplays[displayIndex].text = "ACHIEVEMENT: Speedrun!";
                statusDisplays[displayIndex++].UpdateVertexData();

                while (displayIndex < statusDisplays.Length) {
                    statusDisplays[displayIndex].text = string.Empty;
                    statusDisplays[displayIndex++].UpdateVertexData();
                }
            }
        }

        startInstructions.SetActive(false);
        displayScreen.SetActive(true);
    }

    /// <summary>
    /// Returns the first role in list order whose brain variable is true. It returns null for an
    /// empty list or when none is set.
    /// </summary>
    private TroyVariableData GetRole(List<TroyVariableData> roles) {
        TroyVariableData role = null;

        for(int i = 0; i < roles.Count; i ++) {
            role = roles[i];
            if(role.GetStatus()){
                return role;
            }
        }

        return null;
    }

}
