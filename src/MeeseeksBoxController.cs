/*
 * Runs a two-by-two twisting-cube puzzle built at runtime from eight block anchors and six
 * turnable sides. Grabbing the box enables the sides. Grabbing a side parents the four blocks on
 * that face to it and joints it to the box so it can only twist about its own up axis. Releasing
 * the side snaps it to 90 degrees, hands its blocks back and checks whether all blocks face the
 * same way. A solved box locks its blocks in, removes the puzzle parts and raises an activation
 * event, while a hard enough collision before that splits it into loose blocks.
 */
using System.Collections;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

[RequireComponent(typeof(PickupableItem))]
public class MeeseeksBoxController : MonoBehaviour {
  [System.Serializable]
  class Turn {
    public Side Side;
    public bool Reverse;
  }
  enum Side {
    Front,
    Back,
    Right,
    Left,
    Up,
    Down,
  }

  [SerializeField]
  Turn[] initialPuzzle;

  /// <summary>
  /// Minimum relative collision speed that splits the box; OnCollisionEnter compares squares, so a
  /// value of 3 means a squared speed of at least 9.
  /// </summary>
  [SerializeField]
  float smashSpeedThreshold;
  [SerializeField]
  float splitSpeed;
  [SerializeField]
  float splitAnchorMoveDistance = 0.006f;

  [SerializeField]
  Transform sidesParent;
  [SerializeField]
  Transform blockAnchorsParent;
  [SerializeField]
  ParticleSystem buttonPoof;
  [SerializeField]
  GameObject button;

  [SerializeField]
  GrabbableItem sidePrefab;
  [SerializeField]
  MeeseeksBoxBlockAnchor blockAnchorPrefab;
  [SerializeField]
  GameObject[] blockPrefabs;
  [SerializeField]
  Collider[] coreColliders;
  [SerializeField]
  ParticleSystem coreParticles;
  [SerializeField]
  MeshFilter originalHighlight;

  [SerializeField]
  AudioClip grabSound;
  [SerializeField]
  AudioClip releaseSound;
  [SerializeField]
  AudioClip snapSound;
  [SerializeField]
  AudioClip smashSound;
  [SerializeField]
  AudioClip solvedSound;

  [SerializeField]
  WorldItem myWorldItem;

  PickupableItem root;
  GrabbableItem[] sides;
  MeeseeksBoxBlockAnchor[] blockAnchors;

  /// <summary>
  /// Set when RootReleased hands the box to the hand holding a side, so the RootGrabbed from that
  /// end-of-frame regrab skips the grab sound and OpenBlocks; RootGrabbed clears it again.
  /// </summary>
  bool regrabRootThisFrame;
  /// <summary>
  /// The side currently held; it is set in SideGrabbed and cleared by SideReleased, by Split, or by
  /// the handover in RootReleased.
  /// </summary>
  GrabbableItem grabbedSide;
  bool isSplit;
  bool isSolved;

  void Awake() {
    root = GetComponent<PickupableItem>();

    // Instantiate anchors, enable them, then store them in
    // blockAnchors
    blockAnchors = new MeeseeksBoxBlockAnchor[8];
    // Anchor i takes its position from its bits: bit 2 sets x, bit 1 sets y and bit 0 sets z, each
    // to ±0.05. For i = 5 (binary 101) the position is (0.05, -0.05, 0.05). Each anchor gets the
    // block prefab with the same index.
    for (int i = 0; i < blockAnchors.Length; i++) {
      MeeseeksBoxBlockAnchor anchor =
          Instantiate(blockAnchorPrefab);
      anchor.name = "BlockAnchor" + i;
      anchor.transform.parent = blockAnchorsParent;
      anchor.transform.localPosition =
          new Vector3(
                i / 4 % 2 - 0.5f,
                i / 2 % 2 - 0.5f,
                i / 1 % 2 - 0.5f
              ) * 0.1f;
      anchor.transform.localRotation = Quaternion.identity;

      AttachablePoint AP = anchor.AttachablePoint;
      AP.prefabsToPopulateWith = new GameObject[] {
        blockPrefabs[i]
      };
      AP.pickupableItemContainingThisPoint = GetComponent<PickupableItem>();
      AP.enabled = true;
      // These handlers keep each anchor's interaction in step with whether it holds a block, and
      // they rerun the solved check on every attach.
      AP.OnObjectWasAttached += BlockAttached;
      AP.OnObjectWasDetached += BlockDetached;

      blockAnchors[i] = anchor;
    }

    // Initialize sides
    sides = new GrabbableItem[6];
    // All six sides start at the parent's centre and differ only in rotation, which turns each
    // side's local up toward a different face axis; AttachBlocksToSide uses that axis to pick the
    // side's blocks.
    for (int i = 0; i < sides.Length; i++) {
      GrabbableItem item = Instantiate(sidePrefab);
      item.name = "Side" + i;
      item.transform.parent = sidesParent;
      item.transform.localPosition = Vector3.zero;

      sides[i] = item;
    }
    sides[(int)Side.Front].transform.localEulerAngles =
        new Vector3(-90, 0, 0);
    sides[(int)Side.Back].transform.localEulerAngles =
        new Vector3(90, 0, 0);
    sides[(int)Side.Right].transform.localEulerAngles =
        new Vector3(0, 0, -90);
    sides[(int)Side.Left].transform.localEulerAngles =
        new Vector3(0, 0, 90);
    sides[(int)Side.Up].transform.localEulerAngles =
        new Vector3(0, 0, 0);
    sides[(int)Side.Down].transform.localEulerAngles =
        new Vector3(180, 0, 0);
  }

  void OnEnable() {
    root.OnGrabbed += RootGrabbed;
    root.OnReleased += RootReleased;

    for (int i = 0; i < sides.Length; i++) {
      // Sides stay disabled until the box itself is grabbed.
      sides[i].enabled = false;
      sides[i].OnGrabbed += SideGrabbed;
      sides[i].OnReleased += SideReleased;
    }
  }

  void OnDisable() {
    if (root != null) {
      root.OnGrabbed -= RootGrabbed;
      root.OnReleased -= RootReleased;
    }

    for (int i = 0; i < sides.Length; i++) {
      if (sides[i] != null) {
        sides[i].OnGrabbed -= SideGrabbed;
        sides[i].OnReleased -= SideReleased;
      }
    }
  }

  void Start() {
    // Plays the scripted turns in order; order matters because each turn moves blocks that later
    // turns pick up.
    for (int i = 0; i < initialPuzzle.Length; i++) {
      PerformTurn(initialPuzzle[i]);
    }
  }

  /// <summary>
  /// Same attach, rotate and detach cycle that a player's twist goes through, but the side turns
  /// exactly 90 degrees, so no snapping is needed; the ForceLockJoint memory is reset after the
  /// rotation, as SnapSide does.
  /// </summary>
  void PerformTurn(Turn turn) {
    Transform sideTransform = sides[(int)turn.Side].transform;
    AttachBlocksToSide(sideTransform);
    sideTransform.Rotate(0, turn.Reverse ? 90 : -90, 0, Space.Self);
    sideTransform.GetComponent<ForceLockJoint>().ResetMemory();
    DetachBlocksFromSide(sideTransform);
  }

  void Update() {
  }

  void RootGrabbed(GrabbableItem grabbable) {
    // After solving, the anchors have been destroyed, so this early return also keeps the loop
    // below away from them.
    if (isSolved) { return; }

    for (int i = 0; i < blockAnchors.Length; i++) {
      blockAnchors[i].DisableInteraction();
    }
    // A split box has no sides left, so only the anchor interaction is changed.
    if (isSplit) { return; }

    SetSidesEnabled(true);
    if (!regrabRootThisFrame) {
      AudioManager.Instance.Play(grabSound, transform.position);
      OpenBlocks();
    }
    regrabRootThisFrame = false;
    root.enabled = false;
  }

  void RootReleased(GrabbableItem grabbable) {
    if (isSolved) { return; }

    for (int i = 0; i < blockAnchors.Length; i++) {
      blockAnchors[i].EnableInteraction();
    }
    if (isSplit) { return; }

    SetSidesEnabled(false);
    // If a side is still held when the box is let go, that hand drops the side and regrabs the box
    // at the end of the frame; the release sound and CloseBlocks are skipped for this handover.
    if (grabbedSide != null) {
      InteractionHandController hand = grabbedSide.CurrInteractableHand;
      if (hand != null) {
        hand.ReleaseCurrGrabbableTempPrepareForReattachOnSameFrame();
        regrabRootThisFrame = true;
        StartCoroutine(DelayedRootReGrabAsync(hand));
      }
      grabbedSide = null;
    } else {
      AudioManager.Instance.Play(releaseSound, transform.position);
      CloseBlocks();
    }
    root.enabled = true;
  }

  void SetSidesEnabled(bool sidesEnabled) {
    for (int i = 0; i < sides.Length; i++) {
      sides[i].enabled = sidesEnabled;
    }
  }

  void OpenBlocks() {
    for (int i = 0; i < blockAnchors.Length; i++) {
      MeeseeksBoxBlock block = blockAnchors[i].GetBlock();
      if (block != null) {
        block.Open();
      }
    }
  }

  void CloseBlocks() {
    for (int i = 0; i < blockAnchors.Length; i++) {
      MeeseeksBoxBlock block = blockAnchors[i].GetBlock();
      if (block != null) {
        block.Close();
      }
    }
  }

  /// <summary>
  /// Waits for the end of the frame so the release has finished before the hand regrabs the root;
  /// the hand may be gone by then, hence the null check.
  /// </summary>
  IEnumerator DelayedRootReGrabAsync(InteractionHandController hand) {
    yield return new WaitForEndOfFrame();
    if (hand != null) {
      hand.ReGrabGrabbable(root);
    }
  }

  void SideGrabbed(GrabbableItem grabbable) {
    grabbedSide = grabbable;

    Transform sideTransform = grabbable.transform;
    AttachBlocksToSide(sideTransform);

    // Locking all movement and X and Z rotation leaves only rotation about the side's local Y, the
    // same axis PerformTurn rotates about.
    ConfigurableJoint J =
        grabbedSide.gameObject.AddComponent<ConfigurableJoint>();
    J.connectedBody = GetComponent<Rigidbody>();
    J.xMotion = J.yMotion = J.zMotion = ConfigurableJointMotion.Locked;
    J.angularXMotion =
        J.angularZMotion =
        ConfigurableJointMotion.Locked;
  }

  void AttachBlocksToSide(Transform sideTransform) {
    // This is the direction of the side's up in the box's local space. An anchor belongs to the
    // face when its normalized position has a dot product above 0.1 with it. Corner (0.05, -0.05,
    // 0.05) normalizes to about (0.577, -0.577, 0.577), which gives 0.577 against +z and -0.577
    // against -z. Against an axis-aligned up, the cutoff therefore picks four corners.
    Vector3 sideAxis =
        transform.InverseTransformDirection(sideTransform.up);
    for (int i = 0; i < blockAnchors.Length; i++) {
      Transform blockTransform = blockAnchors[i].transform;
      if (Vector3.Dot(blockTransform.localPosition.normalized, sideAxis) >
            0.1f) {
        blockTransform.SetParent(sideTransform, true);
      }
    }
  }

  void SideReleased(GrabbableItem grabbable) {
    // Removes the joint added in SideGrabbed before the side is snapped.
    Destroy(grabbedSide.gameObject.GetComponent<ConfigurableJoint>());

    Transform sideTransform = grabbedSide.transform;
    SnapSide(sideTransform);
    DetachBlocksFromSide(sideTransform);

    grabbedSide = null;
    CheckSolved();
  }

  /// <summary>
  /// Every anchor is rounded, not only those on this side, so float error from twisting cannot
  /// build up over many turns; a coordinate of 0.0499 becomes round(0.998) * 0.05 = 0.05.
  /// </summary>
  void DetachBlocksFromSide(Transform sideTransform) {
    for (int i = 0; i < blockAnchors.Length; i++) {
      Transform blockTransform = blockAnchors[i].transform;
      if (blockTransform.parent == sideTransform) {
        blockTransform.SetParent(blockAnchorsParent, true);
      }

      // Round to the nearest half
      Vector3 localPosition = blockTransform.localPosition;
      localPosition.x = Mathf.Round(localPosition.x / 0.05f) * 0.05f;
      localPosition.y = Mathf.Round(localPosition.y / 0.05f) * 0.05f;
      localPosition.z = Mathf.Round(localPosition.z / 0.05f) * 0.05f;
      blockTransform.localPosition = localPosition;
    }
  }

  /// <summary>
  /// Rounds each Euler angle to the nearest multiple of 90, so a side let go at 47 degrees lands on
  /// 90 and one let go at 44 lands on 0.
  /// </summary>
  void SnapSide(Transform sideTransform) {
    Vector3 localEulerAngles = sideTransform.localEulerAngles;
    localEulerAngles.x = Mathf.Round(localEulerAngles.x / 90f) * 90f;
    localEulerAngles.y = Mathf.Round(localEulerAngles.y / 90f) * 90f;
    localEulerAngles.z = Mathf.Round(localEulerAngles.z / 90f) * 90f;
    sideTransform.localEulerAngles = localEulerAngles;
    sideTransform.GetComponent<ForceLockJoint>().ResetRotationMemory();
    AudioManager.Instance.Play(snapSound, sideTransform.position);
  }

  void BlockAttached(AttachablePoint point, AttachableItem obj) {
    MeeseeksBoxBlockAnchor anchor = point.GetComponent<MeeseeksBoxBlockAnchor>();
    if (anchor != null) {
      anchor.AllowInteraction();
    }
    CheckSolved();
  }

  void BlockDetached(AttachablePoint point, AttachableItem obj) {
    MeeseeksBoxBlockAnchor anchor = point.GetComponent<MeeseeksBoxBlockAnchor>();
    if (anchor != null) {
      anchor.DisallowInteraction();
    }
  }

  /// <summary>
  /// The puzzle counts as solved when every anchor holds a block and every block's up and right lie
  /// within 0.1 degrees of the first block's. Any empty anchor or misaligned block returns without
  /// changing state. The zero vector marks that no reference block has been seen yet.
  /// </summary>
  void CheckSolved() {
    Vector3 upAxis = Vector3.zero;
    Vector3 rightAxis = Vector3.zero;
    for (int i = 0; i < blockAnchors.Length; i++) {
      MeeseeksBoxBlock block = blockAnchors[i].GetBlock();
      if (block == null) {
        return;
      }
      if (upAxis == Vector3.zero) {
        upAxis = block.transform.up;
        rightAxis = block.transform.right;
      } else {
        float diff1 =
            Vector3.Angle(block.transform.up, upAxis);
        float diff2 =
            Vector3.Angle(block.transform.right, rightAxis);
        if (diff1 > 0.1f || diff2 > 0.1f) {
          return;
        }
      }
    }

    isSolved = true;
    OnSolved();
  }

  /// <summary>
  /// CheckSolved only gets here with a block on every anchor, so GetBlock in the loop is not null.
  /// Destroying both parents removes the anchors and sides; the isSolved checks in the grab and
  /// collision handlers keep later calls away from them.
  /// </summary>
  void OnSolved() {
    AudioManager.Instance.Play(solvedSound, transform);

    for (int i = 0; i < blockAnchors.Length; i++) {
      blockAnchors[i].GetBlock().LockIn(transform);
    }
    if (blockAnchorsParent != null) {
      Destroy(blockAnchorsParent.gameObject);
    }
    if (sidesParent != null) {
      Destroy(sidesParent.gameObject);
    }
    originalHighlight.gameObject.SetActive(true);
    root.enabled = true;

    WorldEventsManager.Instance.EventOccurredSingleItem(myWorldItem.Data, "ACTIVATED");

    StartCoroutine(UnlockAsync());
  }

  /// <summary>
  /// Shows the poof and the button in the same frame the coroutine starts.
  /// </summary>
  IEnumerator UnlockAsync() {
    buttonPoof.Play();
    button.SetActive(true);
    yield break;
  }

  void OnCollisionEnter(Collision collision) {
    if (isSplit || isSolved) { return; }

    // Comparing squared magnitudes avoids a square root: with a threshold of 3, a relative speed
    // of 3.2 gives 10.24, which is at least 9, so the box splits.
    if (collision.relativeVelocity.sqrMagnitude >=
          smashSpeedThreshold *
          smashSpeedThreshold) {
      AudioManager.Instance.Play(smashSound,
          transform.position);
      Split();
    }
  }

  /// <summary>
  /// Drops any hand holds, removes the sides, turns the core colliders on and pushes each block
  /// away from the box centre at splitSpeed; isSplit is set last.
  /// </summary>
  void Split() {
    originalHighlight.gameObject.SetActive(false);
    if (grabbedSide != null) {
      Transform heldSideTransform = grabbedSide.transform;
      grabbedSide.CurrInteractableHand.TryRelease(false, true);
      // If releasing the hand did not already clear grabbedSide, the held side is snapped here and
      // its blocks handed back, as SideReleased would do.
      if (grabbedSide != null) {
        SnapSide(heldSideTransform);
        DetachBlocksFromSide(heldSideTransform);
        grabbedSide = null;
      }
    }
    if (root.IsCurrInHand) {
      root.CurrInteractableHand.TryRelease(false, true);
      CloseBlocks();
    }
    if (sidesParent != null) {
      Destroy(sidesParent.gameObject);
    }
    for (int i = 0; i < coreColliders.Length; i++) {
      coreColliders[i].enabled = true;
    }
    coreParticles.Play();

    for (int i = 0; i < blockAnchors.Length; i++) {
      Vector3 m =
          blockAnchors[i].transform.localPosition;
      // Pushes the anchor outward along its own direction: with the default 0.006, a corner about
      // 0.0866 from the centre moves to about 0.0926.
      m +=
          m.normalized *
          splitAnchorMoveDistance;
      blockAnchors[i].
      transform.localPosition = m;

      MeeseeksBoxBlock block =
          blockAnchors[i].GetBlock();
      if (block != null) {
        block.BecomeIndependent(
          (
            block.transform.position -
            this.transform.position
          ).normalized * splitSpeed);
      }
      // From here on, a loose block can only be detached while its anchor point is held.
      blockAnchors[i].AttachablePoint.onlyAllowDetachWhenPointIsBeingHeld = true;
    }
    isSplit = true;
  }
}
