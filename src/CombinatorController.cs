/*
 * Runs a two-pad combination station: when the go button is pushed, it takes the newest item, head
 * or hand on each pad, asks a data matrix for an outcome, and then either instantiates a matching
 * recipe prefab or passes the ingredients to a handler that builds the result. A produced result
 * is tagged with a CombinatedItemController, delivered through the materializer, and followed by a
 * cooldown during which any push counts as a failure. Pad glow, tube fades and highlight materials
 * follow the collection zones' add and remove events. Outcomes listed in an unlockable set stay
 * blocked until something is attached to that set's point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using LanlaLin;
using LanlaLin.Audio;

/// <summary>
/// Left and right pads are not symmetric in meaning: the matrix result decides which side supplies
/// the primary ingredient, and BuildIngredientInfo maps that choice back to the pads.
/// </summary>
public class CombinatorController : MonoBehaviour
{
    [SerializeField, Header("Combination Pad")]
    private ItemCollectionZone collectionZoneLeft;
    [SerializeField]
    private ItemCollectionZone collectionZoneRight;

    [SerializeField]
    private BodyPartDetectionZone bodyPartDetectionZoneLeft;
    [SerializeField]
    private BodyPartDetectionZone bodyPartDetectionZoneRight;

    /// <summary>
    /// Seconds CooldownAsync waits before the button is ready again; with the default 3, any push
    /// within 3 seconds of a success is treated as a failure.
    /// </summary>
    [SerializeField]
    private float cooldown = 3.0f;

    /// <summary>
    /// Alpha written to a pad's glow tint while it holds an item; EMPTY_PAD_ALPHA is written when
    /// the pad empties and at Start. Only alpha changes, so the tint's RGB set on the material is
    /// kept.
    /// </summary>
    private const float ITEM_ON_PAD_ALPHA = 0.4f;
    private const float EMPTY_PAD_ALPHA = 0.1f;

    [SerializeField]
    private PushableButton goButton;

    [SerializeField]
    private MeshRenderer buttonRenderer;

    [SerializeField]
    private Material readyMaterial;

    [SerializeField]
    private Material cooldownMaterial;

    [SerializeField]
    private Renderer glowPlaneLeft;

    [SerializeField]
    private Renderer glowPlaneRight;

    [SerializeField]
    private Renderer tubeLeftRenderer;

    [SerializeField]
    private Renderer tubeRightRenderer;

    [SerializeField]
    private Renderer resultPadLeftHighlight;

    [SerializeField]
    private Renderer resultPadRightHighlight;

    [SerializeField]
    private Material emisYellow;

    [SerializeField]
    private Material emisBlue;

    [SerializeField]
    private Material emisOff;

    [SerializeField, Header("Result Effects")]
    private AudioClip successCombineClip;

    [SerializeField]
    private AudioClip failCombineClip;

    [SerializeField]
    private PackageDeliveryTeleportSystem materializer;

    /// <summary>
    /// Set for the whole cooldown coroutine; GoButtonPushed checks it first and turns the push into
    /// a failure.
    /// </summary>
    private bool isCoolingDown;
    /// <summary>
    /// Guards BlinkError so repeated failures during a blink do not start overlapping coroutines
    /// that fight over the text's active state.
    /// </summary>
    private bool isTextBlinking;

    [SerializeField, Header("Body Part Replacements")]
    private ItemReplacement headReplacement;

    [SerializeField]
    private ItemReplacement leftHandReplacement;

    [SerializeField]
    private ItemReplacement rightHandReplacement;

    [SerializeField, Header("Results")]
    private CombinatorDataMatrix combinatorDataMatrix;

    /// <summary>
    /// Searched before handledCombinations, so an outcome present in both always spawns the recipe
    /// prefab and never reaches its handler.
    /// </summary>
    [SerializeField]
    private List<RecipeCombination> recipes;

    [SerializeField]
    private List<HandledCombination> handledCombinations;

    [SerializeField, Header("Unlockable Sets")]
    private List<UnlockableCombinationSet> unlockableCombinationSets;

    /// <summary>
    /// Every system in this array is moved to the locked set's attach point and played when a
    /// locked outcome is attempted.
    /// </summary>
    [SerializeField]
    private ParticleSystem[] lockedCombinationPFX;

    /// <summary>
    /// Component type names that RemoveComponents destroys last, in the order of their index here;
    /// names not listed are destroyed at once.
    /// </summary>
    [SerializeField, Header("White Lists")]
    private CombinatorTypeRemovalOrder removalOrder;

    [SerializeField, Header("Text Area")]
    private TextMeshPro statusText;

    [SerializeField]
    private string idleText;

    [SerializeField]
    private string comboText;

    [SerializeField]
    private string errrorText;

    /// <summary>
    /// When both test entries are set, Start runs one TryCombination with them, which also spawns
    /// and delivers the result.
    /// </summary>
    [SerializeField, Header("Debugging")]
    private WorldItemData testLeftWorldItemData = null;

    [SerializeField]
    private WorldItemData testRightWorldItemData = null;

    /// <summary>
    /// When set, this handler replaces the configured handler for every outcome found in
    /// handledCombinations; recipes are not affected.
    /// </summary>
    [SerializeField]
    private CombinatorCombinationHandler forceUseHandler;

    public WorldItemData[] AllWorldItemData;

    /// <summary>
    /// Subscribe and unsubscribe from events
    /// </summary>
    private void OnEnable()
    {
        // Each subscription here is undone in OnDisable, so re-enabling the component does not
        // register the handlers twice.
        goButton.OnButtonPushed += GoButtonPushed;

        for (int i = 0; i < unlockableCombinationSets.Count; i++)
        {
            unlockableCombinationSets[i].attachPoint.OnObjectWasAttached += UnlockableAttachPoint_ItemWasAttached;
        }

        collectionZoneLeft.OnItemsInCollectionAdded += OnItemsInCollectionAdded;
        collectionZoneRight.OnItemsInCollectionAdded += OnItemsInCollectionAdded;

        collectionZoneLeft.OnItemsInCollectionRemoved += OnItemsInCollectionRemoved;
        collectionZoneRight.OnItemsInCollectionRemoved += OnItemsInCollectionRemoved;
    }
    private void OnDisable()
	{
        goButton.OnButtonPushed -= GoButtonPushed;

        for (int i = 0; i < unlockableCombinationSets.Count; i++)
        {
            unlockableCombinationSets[i].attachPoint.OnObjectWasAttached -= UnlockableAttachPoint_ItemWasAttached;
        }

        collectionZoneLeft.OnItemsInCollectionAdded -= OnItemsInCollectionAdded;
        collectionZoneRight.OnItemsInCollectionAdded -= OnItemsInCollectionAdded;

        collectionZoneLeft.OnItemsInCollectionRemoved -= OnItemsInCollectionRemoved;
        collectionZoneRight.OnItemsInCollectionRemoved -= OnItemsInCollectionRemoved;

        // Clears the cooldown flag in case CooldownAsync does not finish, for example because
        // deactivating the GameObject stops its coroutines; otherwise every later push would fail.
        isCoolingDown = false;
	}

    private void Start()
    {
        statusText.text = idleText;

        if (testLeftWorldItemData != null && testRightWorldItemData != null)
        {
            TryCombination(testLeftWorldItemData, testRightWorldItemData);
        }

        // Reading Renderer.material gives each renderer its own material instance, so the tint
        // changes here and in the event handlers affect only this pad.
        Color colLeft = glowPlaneLeft.material.GetColor("_TintColor");
        Color colRight = glowPlaneRight.material.GetColor("_TintColor");

        glowPlaneLeft.material.SetColor("_TintColor", new Color(colLeft.r, colLeft.g, colLeft.b, EMPTY_PAD_ALPHA));
        glowPlaneRight.material.SetColor("_TintColor", new Color(colRight.r, colRight.g, colRight.b, EMPTY_PAD_ALPHA));
    }

    /// <summary>
    /// Lights a pad when an item enters it: left pad highlight goes blue, right goes yellow, the
    /// glow alpha rises to ITEM_ON_PAD_ALPHA, and the pad's tube fades in.
    /// </summary>
    private void OnItemsInCollectionAdded(ItemCollectionZone itemCollectionZone, PickupableItem pickupableItem)
    {
        // Right-side renderers are the default; any zone other than collectionZoneLeft is treated
        // as the right pad.
        Renderer glowPlaneToModify = glowPlaneRight;
        Renderer tubeToModify = tubeRightRenderer;

        if (itemCollectionZone == collectionZoneLeft)
        {
            glowPlaneToModify = glowPlaneLeft;
            tubeToModify = tubeLeftRenderer;

            resultPadLeftHighlight.material = emisBlue;
        }
        else
        {
            resultPadRightHighlight.material = emisYellow;
        }

        Color col = glowPlaneToModify.material.GetColor("_TintColor");
        glowPlaneToModify.material.SetColor("_TintColor", new Color(col.r, col.g, col.b, ITEM_ON_PAD_ALPHA));

        ///////////////
        //TWEEN Code //
        ///////////////

        Go.killAllTweensWithTarget(tubeToModify);

        // Forces alpha to 0 first so the half-second fade always starts from fully transparent,
        // even if the previous fade-out was cut short.
        tubeToModify.material.color = new Color(tubeToModify.material.color.r, tubeToModify.material.color.g, tubeToModify.material.color.b, 0.0f);
        // The target colour is read after alpha was set to 0, so it keeps the current RGB and only
        // alpha moves to 1, with an ease that starts slowly.
        Go.to(tubeToModify, 0.5f, new GoTweenConfig()
            .materialColor(new Color(tubeToModify.material.color.r, tubeToModify.material.color.g, tubeToModify.material.color.b, 1.0f), "_Color")
            .setEaseType(GoEaseType.CubicIn));
    }

    /// <summary>
    /// Reverses OnItemsInCollectionAdded for a pad: highlight off, glow back to EMPTY_PAD_ALPHA,
    /// and the tube fades from alpha 1 to 0.
    /// </summary>
    private void OnItemsInCollectionRemoved(ItemCollectionZone itemCollectionZone, PickupableItem pickupableItem)
    {
        //Only do the effect if everything has been removed
        if (itemCollectionZone.ItemsInCollection.Count > 1)
        {
            return;
        }

        Renderer glowPlaneToModify = glowPlaneRight;
        Renderer tubeToModify = tubeRightRenderer;

        if (itemCollectionZone == collectionZoneLeft)
        {
            glowPlaneToModify = glowPlaneLeft;
            tubeToModify = tubeLeftRenderer;

            resultPadLeftHighlight.material = emisOff;
        }
        else
        {
            resultPadRightHighlight.material = emisOff;
        }

        Color col = glowPlaneToModify.material.GetColor("_TintColor");
        glowPlaneToModify.material.SetColor("_TintColor", new Color(col.r, col.g, col.b, EMPTY_PAD_ALPHA));

        ///////////////
        //TWEEN Code //
        ///////////////

        Go.killAllTweensWithTarget(tubeToModify);

        tubeToModify.material.color = new Color(tubeToModify.material.color.r, tubeToModify.material.color.g, tubeToModify.material.color.b, 1.0f);
        Go.to(tubeToModify, 0.5f, new GoTweenConfig()
            .materialColor(new Color(tubeToModify.material.color.r, tubeToModify.material.color.g, tubeToModify.material.color.b, 0.0f), "_Color")
            .setEaseType(GoEaseType.CubicOut));
    }

    /// <summary>
    /// Entry point of a combination attempt; every path that does not end in a successful
    /// TryCombination ends in CombineFailure.
    /// </summary>
    private void GoButtonPushed(PushableButton button)
    {
        if (isCoolingDown)
        {
            CombineFailure();
            return;
        }

        // Both pads must hold something, either a collected item or a detected head or hand; the
        // right pad is checked first, the left inside it.
        if (collectionZoneRight.ItemsInCollection.Count > 0 ||
            bodyPartDetectionZoneRight.DetectedHeadControllers.Count > 0 ||
            bodyPartDetectionZoneRight.DetectedHandControllers.Count > 0)
        {
            if (collectionZoneLeft.ItemsInCollection.Count > 0 ||
                bodyPartDetectionZoneLeft.DetectedHeadControllers.Count > 0 ||
                bodyPartDetectionZoneLeft.DetectedHandControllers.Count > 0)
            {
                // Each side uses a fixed priority: collected item, then head, then hand, and
                // within each list the last entry, which BuildIngredientInfo repeats so both pick
                // the same object.
                WorldItem leftWorldItem = null;
                if (collectionZoneLeft.ItemsInCollection.Count > 0)
                {
                    leftWorldItem = collectionZoneLeft.ItemsInCollection[collectionZoneLeft.ItemsInCollection.Count - 1].GetComponent<WorldItem>();
                }
                else if (bodyPartDetectionZoneLeft.DetectedHeadControllers.Count > 0)
                {
                    leftWorldItem = bodyPartDetectionZoneLeft.DetectedHeadControllers[bodyPartDetectionZoneLeft.DetectedHeadControllers.Count - 1].GetComponent<WorldItem>();
                }
                else if (bodyPartDetectionZoneLeft.DetectedHandControllers.Count > 0)
                {
                    // For a hand, the WorldItem is looked up in the children of its interaction
                    // hand controller rather than on the detected controller.
                    leftWorldItem = bodyPartDetectionZoneLeft.DetectedHandControllers[bodyPartDetectionZoneLeft.DetectedHandControllers.Count - 1].InteractionHandController.GetComponentInChildren<WorldItem>();
                }

                WorldItem rightWorldItem = null;
                if (collectionZoneRight.ItemsInCollection.Count > 0)
                {
                    rightWorldItem = collectionZoneRight.ItemsInCollection[collectionZoneRight.ItemsInCollection.Count - 1].GetComponent<WorldItem>();
                }
                else if (bodyPartDetectionZoneRight.DetectedHeadControllers.Count > 0)
                {
                    rightWorldItem = bodyPartDetectionZoneRight.DetectedHeadControllers[bodyPartDetectionZoneRight.DetectedHeadControllers.Count - 1].GetComponent<WorldItem>();
                }
                else if (bodyPartDetectionZoneRight.DetectedHandControllers.Count > 0)
                {
                    rightWorldItem = bodyPartDetectionZoneRight.DetectedHandControllers[bodyPartDetectionZoneRight.DetectedHandControllers.Count - 1].InteractionHandController.GetComponentInChildren<WorldItem>();
                }

                // If either lookup finds no WorldItem, nothing is combined and the push falls
                // through to the failure feedback.
                if (rightWorldItem != null && leftWorldItem != null)
                {
                    if (TryCombination(leftWorldItem.Data, rightWorldItem.Data))
                    {
                        // The analytics event is sent only after a successful combination.
                        AnalyticsManager.CustomEvent("Combinator", "Combinated Items", new string[] { leftWorldItem.Data.ItemName, rightWorldItem.Data.ItemName });
                        return;
                    }
                }
            }
        }

        CombineFailure();
    }

    /// <summary>
    /// Answers whether the matrix's first option for this pair leads to a recipe or a handler,
    /// without checking locks, spawning anything, starting the cooldown or trying the second
    /// option.
    /// </summary>
    public bool TestCombination(WorldItemData leftWorldItemData, WorldItemData rightWorldItemData)
    {
        CombinatorResult combinatorResult = combinatorDataMatrix.GetCombinatorResult(leftWorldItemData, rightWorldItemData, false);

        if (combinatorResult != null && combinatorResult.outcome != null)
        {
            RecipeCombination recipeCombination = SearchRecipeList(combinatorResult.outcome);

            if (recipeCombination != null)
            {
                return true;
            }

            HandledCombination handledCombination = SearchHandledCombinationList(combinatorResult.outcome);

            if (handledCombination != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Asks the matrix for an outcome, rejects locked outcomes, then tries the recipe list and the
    /// handler list in that order; a produced object is tagged, delivered and announced. If the
    /// first option yields nothing, the method calls itself once with getSecondOption true.
    /// </summary>
    private bool TryCombination(WorldItemData leftWorldItemData, WorldItemData rightWorldItemData, bool getSecondOption = false)
    {
        CombinatorResult combinatorResult = combinatorDataMatrix.GetCombinatorResult(leftWorldItemData, rightWorldItemData, getSecondOption);

        if (combinatorResult != null && combinatorResult.outcome != null)
        {
            GameObject resultObject = null;

            //Check if the outcome has prerequisites
            if(CheckIfOutcomeLocked(combinatorResult.outcome))
            {
                WorldEventsManager.Instance.EventOccurredItemAppliedToItem(leftWorldItemData, rightWorldItemData, "COMBINATED_WITH");
                return false;
            }

            RecipeCombination recipeCombination = SearchRecipeList(combinatorResult.outcome);

            if (recipeCombination != null)
            {
                Debug.Log("Found recipe combination");
                // The prefab is instantiated as is; a recipe result does not consume or use the
                // pad objects.
                resultObject = Instantiate(recipeCombination.Prefab);
            }

            //If recipe created an object then skip rest
            if (resultObject == null)
            {
                HandledCombination handledCombination = SearchHandledCombinationList(combinatorResult.outcome);

                if (handledCombination != null)
                {
                    // Resolves which pad objects act as primary and secondary for the handler,
                    // following the matrix's primary and secondary data.
                    CombinationIngredientInfo ingredientInfo = BuildIngredientInfo(combinatorResult, leftWorldItemData, rightWorldItemData);

                    StasisFieldItem primaryStasisField = ingredientInfo.primaryGameObject.GetComponent<StasisFieldItem>();
                    StasisFieldItem secondaryStasisField = ingredientInfo.secondaryGameObject.GetComponent<StasisFieldItem>();

                    // Stasis is switched off on both ingredients around the handler call and
                    // switched back on afterwards. Only the primary's drag values are saved, and
                    // both fields are restored with them; when the primary has no stasis field
                    // both values stay 0.
                    float primaryDrag = 0.0f;
                    float primaryAngularDrag = 0.0f;

                    if (primaryStasisField != null)
                    {
                        primaryStasisField.DeactivateStasis(false);
                        primaryDrag = ingredientInfo.primaryGameObject.GetComponent<Rigidbody>().drag;
                        primaryAngularDrag = ingredientInfo.primaryGameObject.GetComponent<Rigidbody>().angularDrag;
                    }

                    if (secondaryStasisField != null)
                    {
                        secondaryStasisField.DeactivateStasis(false);
                    }

                    if (forceUseHandler != null)
                    {
                        resultObject = forceUseHandler.HandleCombination(ingredientInfo, this);
                    }
                    else
                    {
                        resultObject = handledCombination.combinationHandler.HandleCombination(ingredientInfo, this);
                    }

                    if (primaryStasisField != null)
                    {
                        primaryStasisField.ActivateStasis(primaryDrag, primaryAngularDrag);
                    }

                    if (secondaryStasisField != null)
                    {
                        secondaryStasisField.ActivateStasis(primaryDrag, primaryAngularDrag);
                    }
                }
            }

            // A null result, from no recipe, no handler, or a handler returning null, skips to the
            // second-option retry.
            if (resultObject != null)
            {
                // Reuses an existing CombinatedItemController on the result or adds one, then
                // records the outcome and both ingredient data on it.
                CombinatedItemController combCon = resultObject.GetComponent<CombinatedItemController>();
                if (combCon == null)
                {
                    combCon = resultObject.AddComponent<CombinatedItemController>();
                }

                combCon.AddCombination(combinatorResult.outcome, combinatorResult.worldItemPrimary, combinatorResult.worldItemSecondary);

                // Delivery also triggers the animation, success sound, combo text and the
                // cooldown.
                ProduceResultObject(resultObject);

                WorldEventsManager.Instance.EventOccurredItemAppliedToItem(leftWorldItemData, rightWorldItemData, "COMBINATED_WITH");

                WorldItem resultWorldItem = resultObject.GetComponent<WorldItem>();
                if (resultWorldItem != null)
                {
                    WorldEventsManager.Instance.EventOccurredSingleItem(resultWorldItem.Data, "COMBINATED");
                }
                else
                {
                    Debug.LogWarning("The result item did not have a World Item on its root object. The \"COMBINATED\" world event was not fired.", resultWorldItem);
                }

                return true;
            }
        }

        //Try the matrix's second option too
        if(getSecondOption == false)
        {
            return TryCombination(leftWorldItemData, rightWorldItemData, true);
        }

        return false;
    }

    /// <summary>
    /// Linear search returning the first recipe whose outcome equals the given one; list order
    /// decides between duplicates.
    /// </summary>
    private RecipeCombination SearchRecipeList(CombinatorOutcomeData outcomeData)
    {
        for (int i = 0; i < recipes.Count; i++)
        {
            if (recipes[i].OutcomeData == outcomeData)
            {
                return recipes[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first handler whose outcome array contains the given outcome, so one handler can
    /// serve many outcomes and earlier list entries win.
    /// </summary>
    private HandledCombination SearchHandledCombinationList(CombinatorOutcomeData outcomeData)
    {
        for (int i = 0; i < handledCombinations.Count; i++)
        {
            for (int j = 0; j < handledCombinations[i].outcomeDatas.Length; ++j)
            {
                if (handledCombinations[i].outcomeDatas[j] == outcomeData)
                {
                    return handledCombinations[i];
                }
            }
        }

        return null;
    }
    
    /// <summary>
    /// Plays the fail sound at the materializer and blinks the error text; with no fail clip
    /// assigned, neither the sound nor the blink happens.
    /// </summary>
    private void CombineFailure()
    {
        if (failCombineClip != null)
        {
            AudioManager.Instance.Play(failCombineClip, materializer.transform.position);

            if (!isTextBlinking)
            {
                StartCoroutine(BlinkError());
            }
        }
    }

    /// <summary>
    /// Shows the error text and toggles its GameObject 8 times at 0.25 second steps, about 2
    /// seconds in all. The even count ends at the starting visibility, and the text is then forced
    /// active and set back to the idle text.
    /// </summary>
    private IEnumerator BlinkError()
    {
        isTextBlinking = true;

        statusText.text = errrorText;

        for (int i = 0; i < 8; ++i)
        {
            yield return new WaitForSeconds(0.25f);

            statusText.gameObject.SetActive(!statusText.gameObject.activeSelf);
        }

        statusText.gameObject.SetActive(true);

        statusText.text = idleText;

        isTextBlinking = false;
    }

    /// <summary>
    /// Runs the success presentation for a result that already exists: animator trigger, delivery
    /// through the materializer, outline renderers switched off, success sound, combo text and the
    /// cooldown.
    /// </summary>
    private void ProduceResultObject(GameObject resultObject)
    {
        GetComponent<Animator>().SetTrigger("combinate");
        materializer.DeliverExistingItem(resultObject, true, null, true, true);

        // The true argument includes inactive children, so outlines on currently hidden parts are
        // switched off too.
        ModelOutlineContainer[] renderers = resultObject.GetComponentsInChildren<ModelOutlineContainer>(true);
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].SetEnableRenderer(false);
        }

        if (successCombineClip != null)
        {
            AudioManager.Instance.Play(successCombineClip, materializer.transform.position);
        }

        statusText.text = comboText;

        Cooldown();
    }

    /// <summary>
    /// Strips an item and its children down to the white-listed component types. Components whose
    /// type name is neither white-listed nor in removalOrder are destroyed in the first pass; those
    /// in removalOrder are collected and destroyed afterwards, sorted by their index there.
    /// </summary>
    public void RemoveComponents(GameObject item, CombinatorTypeWhiteList whiteList)
    {
        Component[] components = item.GetComponentsInChildren(typeof(Component));

        List<Component> shortList = new List<Component>();

        for (int i = 0; i < components.Length; ++i)
        {
            // Matching is by the component type's short Name, not its full type, so equal names
            // from different namespaces are treated the same.
            if (!whiteList.Contains(components[i].GetType().Name))
            {
                if (removalOrder.Contains(components[i].GetType().Name))
                {
                    shortList.Add(components[i]);
                }
                else
                {
                    Destroy(components[i]);
                }
            }
        }

        if (shortList.Count > 0)
        {
            List<Component> sortedReorderList = new List<Component>();

            // Selection sort by removal-order index, lowest first; ties keep list order because
            // the comparison is strict. Example: indices 2, 0, 2 in shortList give the order 0, 2,
            // 2.
            while (shortList.Count > 0)
            {
                int next = 0;
                int lowest = -1;

                for (int i = 0; i < shortList.Count; ++i)
                {
                    if (lowest < 0 || removalOrder.GetIndexOf(shortList[i].GetType().Name) < lowest)
                    {
                        lowest = removalOrder.GetIndexOf(shortList[i].GetType().Name);
                        next = i;
                    }
                }

                sortedReorderList.Add(shortList[next]);
                shortList.RemoveAt(next);
            }

            // Destroy calls are issued in the sorted order; Unity carries them out at the end of
            // the frame.
            while (sortedReorderList.Count > 0)
            {
                Destroy(sortedReorderList[0]);
                sortedReorderList.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Maps the matrix's primary and secondary data back to objects on the pads. If the primary
    /// matches the left data, the left pad supplies the primary and the right pad the secondary; if
    /// it matches the right data, the roles swap.
    /// </summary>
    private CombinationIngredientInfo BuildIngredientInfo(CombinatorResult result, WorldItemData leftWorldItemData, WorldItemData rightWorldItemData)
    {
        CombinationIngredientInfo returnResult = new CombinationIngredientInfo();

        returnResult.primaryWorldItemData = result.worldItemPrimary;
        returnResult.secondaryWorldItemData = result.worldItemSecondary;

        returnResult.combinationOutcomeData = result.outcome;

        // When both pads hold the same data this branch matches first, so the left pad becomes
        // primary. If the primary matches neither pad, both game objects stay null.
        if (result.worldItemPrimary == leftWorldItemData)
        {
            if (collectionZoneLeft.ItemsInCollection.Count > 0)
            {
                returnResult.primaryGameObject = collectionZoneLeft.ItemsInCollection[collectionZoneLeft.ItemsInCollection.Count - 1].gameObject;
            }
            else if (bodyPartDetectionZoneLeft.DetectedHeadControllers.Count > 0)
            {
                // A detected head is not passed itself; the configured head replacement object is
                // used instead.
                returnResult.primaryGameObject = headReplacement.ReplacementObject;
            }
            else if (bodyPartDetectionZoneLeft.DetectedHandControllers.Count > 0)
            {
                // Hands are routed by handedness to the left or right replacement object; only a
                // hand without handedness passes its own controller GameObject, with a warning.
                if (bodyPartDetectionZoneLeft.DetectedHandControllers[bodyPartDetectionZoneLeft.DetectedHandControllers.Count - 1].Handedness == Handedness.Left)
                {
                    returnResult.primaryGameObject = leftHandReplacement.ReplacementObject;
                }
                else if(bodyPartDetectionZoneLeft.DetectedHandControllers[bodyPartDetectionZoneLeft.DetectedHandControllers.Count - 1].Handedness == Handedness.Right)
                {
                    returnResult.primaryGameObject = rightHandReplacement.ReplacementObject;
                }
                else
                {
                    returnResult.primaryGameObject = bodyPartDetectionZoneLeft.DetectedHandControllers[bodyPartDetectionZoneLeft.DetectedHandControllers.Count - 1].gameObject;
                    Debug.LogWarning("Handedness not set, so combinator will not use replacement hand object. This could lead to unexpected errors if original hand is cloned.", returnResult.primaryGameObject);
                }
            }

            if (collectionZoneRight.ItemsInCollection.Count > 0)
            {
                returnResult.secondaryGameObject = collectionZoneRight.ItemsInCollection[collectionZoneRight.ItemsInCollection.Count - 1].gameObject;
            }
            else if (bodyPartDetectionZoneRight.DetectedHeadControllers.Count > 0)
            {
                returnResult.secondaryGameObject = headReplacement.ReplacementObject;
            }
            else if (bodyPartDetectionZoneRight.DetectedHandControllers.Count > 0)
            {
                if (bodyPartDetectionZoneRight.DetectedHandControllers[bodyPartDetectionZoneRight.DetectedHandControllers.Count - 1].Handedness == Handedness.Left)
                {
                    returnResult.secondaryGameObject = leftHandReplacement.ReplacementObject;
                }
                else if (bodyPartDetectionZoneRight.DetectedHandControllers[bodyPartDetectionZoneRight.DetectedHandControllers.Count - 1].Handedness == Handedness.Right)
                {
                    returnResult.secondaryGameObject = rightHandReplacement.ReplacementObject;
                }
                else
                {
                    returnResult.secondaryGameObject = bodyPartDetectionZoneRight.DetectedHandControllers[bodyPartDetectionZoneRight.DetectedHandControllers.Count - 1].gameObject;
                    Debug.LogWarning("Handedness not set, so combinator will not use replacement hand object. This could lead to unexpected errors if original hand is cloned.", returnResult.primaryGameObject);
                }
            }
        }

        else if (result.worldItemPrimary == rightWorldItemData)
        {
            if (collectionZoneRight.ItemsInCollection.Count > 0)
            {
                returnResult.primaryGameObject = collectionZoneRight.ItemsInCollection[collectionZoneRight.ItemsInCollection.Count - 1].gameObject;
            }
            else if (bodyPartDetectionZoneRight.DetectedHeadControllers.Count > 0)
            {
                returnResult.primaryGameObject = headReplacement.ReplacementObject;
            }
            else if (bodyPartDetectionZoneRight.DetectedHandControllers.Count > 0)
            {
                if (bodyPartDetectionZoneRight.DetectedHandControllers[bodyPartDetectionZoneRight.DetectedHandControllers.Count - 1].Handedness == Handedness.Left)
                {
                    returnResult.primaryGameObject = leftHandReplacement.ReplacementObject;
                }
                else if (bodyPartDetectionZoneRight.DetectedHandControllers[bodyPartDetectionZoneRight.DetectedHandControllers.Count - 1].Handedness == Handedness.Right)
                {
                    returnResult.primaryGameObject = rightHandReplacement.ReplacementObject;
                }
                else
                {
                    returnResult.primaryGameObject = bodyPartDetectionZoneRight.DetectedHandControllers[bodyPartDetectionZoneRight.DetectedHandControllers.Count - 1].gameObject;
                    Debug.LogWarning("Handedness not set, so combinator will not use replacement hand object. This could lead to unexpected errors if original hand is cloned.", returnResult.primaryGameObject);
                }
            }

            if (collectionZoneLeft.ItemsInCollection.Count > 0)
            {
                returnResult.secondaryGameObject = collectionZoneLeft.ItemsInCollection[collectionZoneLeft.ItemsInCollection.Count - 1].gameObject;
            }
            else if (bodyPartDetectionZoneLeft.DetectedHeadControllers.Count > 0)
            {
                returnResult.secondaryGameObject = headReplacement.ReplacementObject;
            }
            else if (bodyPartDetectionZoneLeft.DetectedHandControllers.Count > 0)
            {
                if (bodyPartDetectionZoneLeft.DetectedHandControllers[bodyPartDetectionZoneLeft.DetectedHandControllers.Count - 1].Handedness == Handedness.Left)
                {
                    returnResult.secondaryGameObject = leftHandReplacement.ReplacementObject;
                }
                else if (bodyPartDetectionZoneLeft.DetectedHandControllers[bodyPartDetectionZoneLeft.DetectedHandControllers.Count - 1].Handedness == Handedness.Right)
                {
                    returnResult.secondaryGameObject = rightHandReplacement.ReplacementObject;
                }
                else
                {
                    returnResult.secondaryGameObject = bodyPartDetectionZoneLeft.DetectedHandControllers[bodyPartDetectionZoneLeft.DetectedHandControllers.Count - 1].gameObject;
                    Debug.LogWarning("Handedness not set, so combinator will not use replacement hand object. This could lead to unexpected errors if original hand is cloned.", returnResult.primaryGameObject);
                }
            }
        }

        return returnResult;
    }

    /// <summary>
    /// Pairs item data with the scene object passed to handlers in place of a detected head or
    /// hand; in this file only ReplacementObject is read.
    /// </summary>
    [System.Serializable]
    private class ItemReplacement
    {
        [SerializeField]
        private WorldItemData dataOfItemToReplace;

        [SerializeField]
        private GameObject replacementObject;

        public WorldItemData DataOfItemToReplace
        {
            get { return dataOfItemToReplace; }
        }

        public GameObject ReplacementObject
        {
            get { return replacementObject; }
        }
    }

    /// <summary>
    /// Starts the cooldown coroutine; called from ProduceResultObject after each successful
    /// combination.
    /// </summary>
    private void Cooldown()
	{
        StartCoroutine(CooldownAsync());
	}

    /// <summary>
    /// Holds isCoolingDown and the cooldown button material for cooldown seconds, then restores the
    /// ready material and idle text and clears the flag.
    /// </summary>
    private IEnumerator CooldownAsync()
    {
        isCoolingDown = true;
        buttonRenderer.material = cooldownMaterial;
        yield return new WaitForSeconds(cooldown);
        buttonRenderer.material = readyMaterial;
        statusText.text = idleText;
        isCoolingDown = false;
    }

    /// <summary>
    /// The first unlockable set containing the outcome decides: unlocked returns false, locked
    /// plays every locked effect at that set's attach point and returns true. An outcome in no set
    /// is never locked.
    /// </summary>
    private bool CheckIfOutcomeLocked(CombinatorOutcomeData outcome)
    {
        //Check all unlockableCombinations, to see if we should unlock it, and play a lock effect
        for (int i = 0; i < unlockableCombinationSets.Count; ++i)
        {
            for (int j = 0; j < unlockableCombinationSets[i].outcomeDatas.Length; ++j)
            {
                if (unlockableCombinationSets[i].outcomeDatas[j] == outcome)
                {
                    if (unlockableCombinationSets[i].isUnlocked)
                    {
                        return false;
                    }

                    for (int h = 0; h < lockedCombinationPFX.Length; ++h)
                    {
                        lockedCombinationPFX[h].transform.position = unlockableCombinationSets[i].attachPoint.transform.position;
                        lockedCombinationPFX[h].Play();
                    }

                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Unlocks every set whose attach point raised the event and disables the attached item's
    /// pickup so it cannot be removed. Nothing in this file sets isUnlocked back to false.
    /// </summary>
    private void UnlockableAttachPoint_ItemWasAttached(AttachablePoint point, AttachableItem item)
    {
        for (int i = 0; i < unlockableCombinationSets.Count; ++i)
        {
            if (unlockableCombinationSets[i].attachPoint == point)
            {
                //Disable the pickupable item, so it can't be taken back out
                item.PickupableItem.enabled = false;
                unlockableCombinationSets[i].isUnlocked = true;
            }
        }
    }
}

/// <summary>
/// Maps one outcome to a prefab that TryCombination instantiates directly, before any handler is
/// considered.
/// </summary>
[System.Serializable]
public class RecipeCombination
{
    [SerializeField]
    private CombinatorOutcomeData outcomeData;

    [SerializeField]
    private GameObject prefab;

    public CombinatorOutcomeData OutcomeData
    {
        get { return outcomeData; }
    }

    public GameObject Prefab
    {
        get { return prefab; }
    }
}

/// <summary>
/// One handler shared by several outcomes; SearchHandledCombinationList returns the first entry
/// whose array lists the outcome.
/// </summary>
[System.Serializable]
public class HandledCombination
{
    public CombinatorCombinationHandler combinationHandler;
    public CombinatorOutcomeData[] outcomeDatas;
}

/// <summary>
/// Filled by BuildIngredientInfo and passed to a combination handler; the game objects can be
/// replacement objects for heads and hands, or null when the primary data matches neither pad.
/// </summary>
public class CombinationIngredientInfo
{
    public CombinatorOutcomeData combinationOutcomeData;
    
    public WorldItemData primaryWorldItemData;
    public WorldItemData secondaryWorldItemData;

    public GameObject primaryGameObject;
    public GameObject secondaryGameObject;
}

/// <summary>
/// Outcomes kept locked until an item is attached to attachPoint; isUnlocked is serialized, so a
/// set can start unlocked from the inspector.
/// </summary>
[System.Serializable]
public class UnlockableCombinationSet
{
    public AttachablePoint attachPoint;
    public CombinatorOutcomeData[] outcomeDatas;

    public bool isUnlocked = false;
}
