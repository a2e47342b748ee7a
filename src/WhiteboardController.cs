/*
 * Shows sprites on a whiteboard by switching between two sprite renderers, wiping the new one on
 * and the old one off in step with the arm's animated z position. ReplaceSprite queues sprites
 * and, when no pass is active, handles them one at a time: it starts erasing the current renderer
 * and waits for RenderSprite, which swaps renderers, triggers the arm and drives the shader's
 * _SwipeRatio. Awake takes the arm from the spawner's last spawned object, so that object must
 * exist before Awake runs.
 */
using LanlaLin;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WhiteboardController : MonoBehaviour
{
    /// <summary>
    /// The arm's local z at the far end of the sweep, used as ratio 1.
    /// </summary>
    const float WHITEBOARD_ARM_MAX = 1.08f;
    private Queue<Sprite> spriteQueue = new Queue<Sprite>();
    public WhiteboardArmController whiteboardArmController { get; private set; }

    [SerializeField]
    private SpriteRenderer[] boardSprites;
    [SerializeField]
    private Transform spriteRoot;

    [SerializeField]
    private GameObjectPrefabSpawner whiteboardArmPrefabSpawner;

    private SpriteRenderer currentSpriteRenderer;
    private SpriteRenderer prevSpriteRenderer;

    // this tracks whether we are currently displaying another sprite,
    // so we can put additional sprites on the queue to be rendered later
    private bool isQueueRendering;

    /// <summary>
    /// Absolute local z of the arm at Awake, used as ratio 0. Example: with a rest z of -0.42, z =
    /// -0.42 gives 0, z = 0.33 gives 0.75/1.5 = 0.5, and z = 1.08 gives 1.
    /// </summary>
    float whiteboardArmStartPosition;

    private void Awake()
    {
        whiteboardArmController = whiteboardArmPrefabSpawner.LastSpawnedPrefabGO.GetComponent<WhiteboardArmController>();
        whiteboardArmStartPosition = Mathf.Abs(whiteboardArmController.WhiteboardArmAnimTransform.localPosition.z);
    }

    /// <summary>
    /// Must be run through StartCoroutine. A call made during a pass only enqueues its sprite and
    /// ends, and the active loop picks that sprite up.
    /// </summary>
    public IEnumerator ReplaceSprite(Sprite sprite)
    {
        spriteQueue.Enqueue(sprite);

        if (isQueueRendering)
        {
            yield break;
        }

        isQueueRendering = true;

        while(spriteQueue.Count > 0)
        {
            // erase existing sprites
            StartCoroutine(AnimateEraseExistingSprites(currentSpriteRenderer));

            yield return StartCoroutine(RenderSprite(spriteQueue.Dequeue()));
        }

        isQueueRendering = false;
    }

    private IEnumerator RenderSprite(Sprite sprite)
    {
        // toggle on the current sprite renderer (and turn the old one off if it exists)
        prevSpriteRenderer = currentSpriteRenderer;

        // The first call finds currentSpriteRenderer null and picks boardSprites[0], and later
        // calls alternate; the array needs at least two entries.
        currentSpriteRenderer = currentSpriteRenderer == boardSprites[0] ? boardSprites[1] : boardSprites[0];
        currentSpriteRenderer.sprite = sprite;
        currentSpriteRenderer.gameObject.SetActive(true);

        whiteboardArmController.ExtendSweepRetract();

        // tell it to wipe sprite on!
        currentSpriteRenderer.material.SetFloat("_SwipeDirection", 3); // from right to left
        currentSpriteRenderer.material.SetFloat("_SwipeRatio", 0);

        float counter = 0;

        // Tracks the arm only for the first half of the sweep clip.
        while(counter <= whiteboardArmController.SweepClip.length/2)
        {
            counter += Time.deltaTime;
            currentSpriteRenderer.material.SetFloat("_SwipeRatio", 
                (whiteboardArmController.WhiteboardArmAnimTransform.localPosition.z + whiteboardArmStartPosition)/(WHITEBOARD_ARM_MAX + whiteboardArmStartPosition));


            yield return null;
        }

        // Forced to 1 so the sprite is fully shown even if the arm stopped short of the maximum.
        currentSpriteRenderer.material.SetFloat("_SwipeRatio", 1);

        // Waits out the second half of the sweep before the next queued sprite starts.
        yield return new WaitForSeconds(whiteboardArmController.SweepClip.length / 2);
    }

    private IEnumerator AnimateEraseExistingSprites(SpriteRenderer spriteRenderer)
    {
        // Null on the very first sprite, when nothing is shown yet.
        if (spriteRenderer == null)
        {
            yield break;
        }

        spriteRenderer.material.SetFloat("_SwipeDirection", 2); // from left to right
        spriteRenderer.material.SetFloat("_SwipeRatio", 0);

        float counter = 0;

        while (counter <= whiteboardArmController.SweepClip.length / 2)
        {
            counter += Time.deltaTime;
            // The inverse of the reveal ratio, so the old sprite disappears as the arm advances.
            spriteRenderer.material.SetFloat("_SwipeRatio",
                1 - (whiteboardArmController.WhiteboardArmAnimTransform.localPosition.z + whiteboardArmStartPosition) / (WHITEBOARD_ARM_MAX + whiteboardArmStartPosition));

            yield return null;
        }

        // The renderer is hidden and emptied, and its ratio is set back to 1.
        spriteRenderer.gameObject.SetActive(false);
        spriteRenderer.sprite = null;
        spriteRenderer.material.SetFloat("_SwipeRatio", 1);
    }

    /// <summary>
    /// Only hides and empties the renderers; the queue and the current and previous references are
    /// left as they are.
    /// </summary>
    public void ClearBoard()
    {
        for (int i = 0; i < boardSprites.Length; i++)
        {
            boardSprites[i].sprite = null;
            boardSprites[i].gameObject.SetActive(false);
        }
    }
}
