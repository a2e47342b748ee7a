/*
 * Runs a timed sorting game: locking the lever up starts it, and locking it down or the timer
 * reaching zero stops it. Each round shows one or more random cell-part prompts. Dropping a
 * matching part into the collection zone clears its prompt, clearing all prompts starts the next
 * round with a fresh timer, and a wrong part costs time. Rounds get harder through a shorter timer
 * and more prompts. On stop, the number of completed rounds goes to the score manager and decides
 * whether an ACTIVATED or DEACTIVATED world event fires.
 */
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class MicroorganismController : MonoBehaviour {
  [SerializeField] private List<CellPartController> cellParts;
  [SerializeField] private ItemCollectionZone collectionZone;
  [Header("Game Settings")]
  [SerializeField] private float initialTimerLength = 10f;
  [SerializeField] private int roundsPerTimerLength = 5;
  [SerializeField] private float timerLengthChange = 1f;
  [SerializeField] private float minimumTimerLength = 2.5f;
  [SerializeField] private int roundsPerNumberOfPrompts = 8;
  [SerializeField] private int maxNumberOfPrompts = 4;
  [SerializeField] private float timerPenaltyForMistake = 2.5f;
  /// <summary>
  /// Number of completed rounds needed for StopGame to fire ACTIVATED instead of DEACTIVATED.
  /// </summary>
  [SerializeField] private float roundsToCompleteTask = 8;
  [SerializeField] private BoxCollider boundingBox;
  [SerializeField] private GameObjectPrefabSpawner swarmControllerSpawner;
  [SerializeField] private MicroorganismScoreManager scoreManager;
  [SerializeField] private GrabbableHinge startLever;
  [SerializeField] private Transform promptLocation;
  [SerializeField] private WorldItem myWorldItem;
  [SerializeField]
  [Header("Audio Settings")]
  private AudioSourceHelper organismLorvevelAudioSource;
  [SerializeField] private AudioClip microGameLoopClip;
  [SerializeField] private AudioClip microGameStartClip;
  [SerializeField] private AnimationCurve AudioPitchCurve;
  [SerializeField] private AudioClip[] mistakeClips;
  [SerializeField] private AudioClip[] successClips;
  [SerializeField]
  [Header("Color Settings")]
  private Color successColor;
  [SerializeField] private Color failColor;
  [SerializeField] private MeshRenderer meshRenderer;

  private MicroorganismSwarmController swarmController;
  private List<GameObject> cellPartPrompts;
  private List<WorldItemData> currentPrompts;
  private bool isRunning;
  private int currentRound;
  private float timer;
  private float currentInitialTimerLength;
  private int currentNumberOfPrompts;
  private float gameStartTime;


  private void OnEnable() {
    collectionZone.OnItemsInCollectionAdded += ItemAdded;
    collectionZone.OnItemsInCollectionRemoved += ItemRemoved;

    startLever.OnUpperLocked += UpperLocked;
    startLever.OnLowerLocked += LowerLocked;
  }

  private void OnDisable() {
    collectionZone.OnItemsInCollectionAdded -= ItemAdded;
    collectionZone.OnItemsInCollectionRemoved -= ItemRemoved;

    startLever.OnUpperLocked -= UpperLocked;
    startLever.OnLowerLocked -= LowerLocked;
  }

  private void Start() {
    currentPrompts = new List<WorldItemData>();

    // Prompt i is shown for cellParts[i], so StartNewRound reads both lists with the same index.
    cellPartPrompts = new List<GameObject>(cellParts.Count);
    for (int i = 0; i < cellParts.Count; i++) {
      if (cellParts[i].CellPartPrompt != null) {
        cellPartPrompts.Add(GameObject.Instantiate(cellParts[i].CellPartPrompt, promptLocation.position, promptLocation.rotation) as GameObject);
        cellPartPrompts[i].SetActive(false);
      } else {
        Debug.LogError("Cell part " + cellParts[i].name + " does not have a prompt assigned.");
      }
    }

    SetupSwarmController();
  }

  private void SetupSwarmController() {
    swarmController = swarmControllerSpawner.SpawnPrefab().GetComponent<MicroorganismSwarmController>();
    swarmController.SetBoundingBox(boundingBox);
  }

  private void Update() {
    if (isRunning) {
      timer -= Time.deltaTime;
      // The colour factor timer / (start - timer) reaches 1 at half time, and Color.Lerp clamps
      // it. With a 10 second start, 8 seconds left gives 4 (full success colour), 5 gives 1 and 2
      // gives 0.25. Pitch follows the curve: 2.0 where it returns 0 and 0.5 where it returns 1.
      meshRenderer.material.SetColor("_Color", Color.Lerp(failColor, successColor, timer / (currentInitialTimerLength - timer)));
      organismLorvevelAudioSource.Pitch = Mathf.Lerp(2.0f, 0.5f, AudioPitchCurve.Evaluate(timer / currentInitialTimerLength));
      scoreManager.SetTimer(timer);
      if (timer <= 0) {
        StopGame();
      }
    }
  }

  private void ItemAdded(ItemCollectionZone zone, PickupableItem item) {
    if (isRunning) {
      CellPartController cellPart = item.GetComponent<CellPartController>();
      if (cellPart != null) {
        // Only a part whose data is still among the open prompts counts. A part that matches no
        // open prompt costs time through TriggerMistake, and objects without a CellPartController
        // are ignored.
        int currPromptIndex = currentPrompts.IndexOf(cellPart.CellWorldItemData);
        if (currPromptIndex >= 0) {
          currentPrompts.RemoveAt(currPromptIndex);
          if (currentPrompts.Count <= 0) {
            AudioManager.Instance.Play(successClips[Random.Range(0, successClips.Length)], transform);
            StartNewRound();
          }
        } else {
          TriggerMistake();
        }
      }
    }

    // Every item entering the zone goes to the swarm, whether or not a game is running and whether
    // or not it matched.
    swarmController.AddEdibleItem(item);
  }

  private void ItemRemoved(ItemCollectionZone zone, PickupableItem item) {
    swarmController.RemoveEdibleItem(item);
  }

  private void UpperLocked(GrabbableHinge hinge, bool isInitial) {
    StartGame();
  }

  private void StartGame() {
    if (isRunning) {
      return;
    }

    isRunning = true;

    organismLorvevelAudioSource.Clip = microGameLoopClip;
    organismLorvevelAudioSource.UnityAudioSource.loop = true;
    organismLorvevelAudioSource.Play();
    if (microGameStartClip != null) {
      AudioManager.Instance.Play(microGameStartClip, transform);
    }

    currentRound = 0;
    currentInitialTimerLength = initialTimerLength;
    timer = currentInitialTimerLength;
    currentNumberOfPrompts = 1;
    gameStartTime = Time.time;

    PlayStartEvents();

    StartNewRound();
  }

  private void PlayStartEvents() {
    scoreManager.StartGame();
  }

  private void LowerLocked(GrabbableHinge hinge, bool isInitial) {
    StopGame();
  }

  private void StopGame() {
    // With this guard, repeated stops from the timer or the lever do nothing after the first.
    if (!isRunning) {
      return;
    }

    currentPrompts.Clear();
    isRunning = false;

    // currentRound counts the round in progress, so one less is the number completed. With
    // roundsToCompleteTask at 8, stopping during round 9 gives 8, which is not below 8, so
    // ACTIVATED fires.
    if ((float)(currentRound - 1) < roundsToCompleteTask) {
      WorldEventsManager.Instance.EventOccurredSingleItem(myWorldItem.Data, "DEACTIVATED");
    } else {
      WorldEventsManager.Instance.EventOccurredSingleItem(myWorldItem.Data, "ACTIVATED");
    }

    PlayStopEvents();
  }

  private void PlayStopEvents() {
    scoreManager.StopGame(currentRound - 1, Time.time - gameStartTime);
    startLever.TweenToNormalizedAxisValue(0f, 0.5f, 0f, GoEaseType.QuadInOut, false);
    organismLorvevelAudioSource.Stop();
    ResetPrompts();
  }

  private void StartNewRound() {
    ResetPrompts();
    currentRound++;
    // With the default values, the timer drops by 1 second every 5 rounds (10 to 9 at round 5, and
    // so on) until round 40 would give 2, which is clamped to 2.5; after that, the first condition
    // blocks further changes. The prompt count rises at rounds 8, 16 and 24 to a maximum of 4.
    if (currentInitialTimerLength > minimumTimerLength && currentRound % roundsPerTimerLength == 0) {
      currentInitialTimerLength -= timerLengthChange;
      if (currentInitialTimerLength < minimumTimerLength) {
        currentInitialTimerLength = minimumTimerLength;
      }
    }
    timer = currentInitialTimerLength;
    if (maxNumberOfPrompts > currentNumberOfPrompts && currentRound % roundsPerNumberOfPrompts == 0) {
      currentNumberOfPrompts++;
    }

    int currPromptIndex = 0;
    float promptHorizontalOffset = 0;
    // Redraws an index whenever its prompt is already showing, so each prompt appears at most once
    // per round; the loop can only finish if there are at least currentNumberOfPrompts prompts.
    // The first three prompts get offsets of 0, 0.3 and -0.3 along promptLocation.right.
    for (int i = 0; i < currentNumberOfPrompts; i++) {
      currPromptIndex = Random.Range(0, cellPartPrompts.Count);
      if (cellPartPrompts[currPromptIndex].gameObject.activeInHierarchy) {
        i--;
        continue;
      } else {
        currentPrompts.Add(cellParts[currPromptIndex].CellWorldItemData);
        cellPartPrompts[currPromptIndex].SetActive(true);
        if (i % 2 == 0) {
          promptHorizontalOffset *= -1;
        } else {
          promptHorizontalOffset += 0.3f;
        }
        cellPartPrompts[currPromptIndex].transform.position = promptLocation.position + promptLocation.right * promptHorizontalOffset;
      }
    }
  }

  /// <summary>
  /// Hides every prompt and moves it back to promptLocation; this runs before each round and when
  /// the game stops.
  /// </summary>
  private void ResetPrompts() {
    for (int i = 0; i < cellPartPrompts.Count; i++) {
      cellPartPrompts[i].transform.position = promptLocation.position;
      cellPartPrompts[i].SetActive(false);
    }
  }

  private void TriggerMistake() {
    // The timer can go below zero here; Update then stops the game on its next frame.
    timer -= timerPenaltyForMistake;
    AudioManager.Instance.Play(mistakeClips[Random.Range(0, mistakeClips.Length)], transform);
  }
}
