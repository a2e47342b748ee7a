using System;
using System.Collections;
using LanlaLin;
using LanlaLin.Teleportation;
using UnityEngine;

// Owns the player's death and respawn. A death fades out and moves the player to the death zone; a
// respawn brings them back to the zone they died in. Invincibility blocks death, and the player's own
// shots hurt them only while PlayerCanShootSelf is set.
public class DeathController : MonoBehaviour
{
    // Null until a scene's DeathController wakes, so callers check it or wait.
    public static DeathController Instance { get; private set; }

    public event Action OnDeath;
    public event Action OnRespawn;

    [SerializeField]
    private UniqueObjectData deathZoneData;
    // The hit box on the player's head; any hit on it kills (optional).
    [SerializeField]
    private HurtTarget playerHurtTarget;
    [SerializeField]
    private float fadeDuration = 1f;

    private TeleportZone respawnZone;
    private Coroutine moveRoutine;

    // True from PlayerDeath until the player is back in the world after PlayerRespawn.
    public bool PlayerIsDead { get; private set; }

    public bool PlayerInvincible { get; set; }

    public bool PlayerCanShootSelf { get; set; }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void OnEnable()
    {
        if (playerHurtTarget != null)
        {
            playerHurtTarget.OnTargetHit += PlayerHit;
        }
    }

    private void OnDisable()
    {
        if (playerHurtTarget != null)
        {
            playerHurtTarget.OnTargetHit -= PlayerHit;
        }
    }

    private void PlayerHit(float damage, Vector3 hitPoint, DamageInstigator instigator)
    {
        if (instigator != null && instigator.InstigatorType == DamageInstigatorType.Player && !PlayerCanShootSelf)
        {
            return;
        }
        PlayerDeath();
    }

    // Ignored while invincible or already dead. OnDeath fires at once, before the move to the death
    // zone, so listeners see the teleport that follows.
    public void PlayerDeath()
    {
        if (PlayerIsDead || PlayerInvincible)
        {
            return;
        }
        PlayerIsDead = true;
        respawnZone = GlobalStorage.Instance.TeleportationController.CurrentZone;
        if (OnDeath != null)
        {
            OnDeath();
        }
        WorldEventsManager.Instance.EventOccurredSingleItem(HeadData(), WorldEvents.DEATH);
        Move(UniqueObjectManager.Instance.GetComponentByUniqueObjectData<TeleportZone>(deathZoneData), false);
    }

    public void PlayerRespawn()
    {
        if (PlayerIsDead)
        {
            Move(respawnZone, true);
        }
    }

    // A newer move replaces one still running, so a respawn can cut a death's fade short.
    private void Move(TeleportZone zone, bool respawn)
    {
        if (moveRoutine != null)
        {
            StopCoroutine(moveRoutine);
        }
        moveRoutine = StartCoroutine(MovePlayer(zone, respawn));
    }

    private IEnumerator MovePlayer(TeleportZone zone, bool respawn)
    {
        ScreenFader fader = LanlaLinStorage.Instance.MasterHMDAndInputController.ScreenFader;
        yield return fader.FadeOut(fadeDuration, false);
        // A scene without that zone leaves the player where they are.
        if (zone != null)
        {
            yield return GlobalStorage.Instance.TeleportationController.Teleport(zone, true, true, false, true);
        }
        if (respawn)
        {
            PlayerIsDead = false;
            if (OnRespawn != null)
            {
                OnRespawn();
            }
            WorldEventsManager.Instance.EventOccurredSingleItem(HeadData(), WorldEvents.RESPAWN);
        }
        fader.FadeIn(fadeDuration, false);
        moveRoutine = null;
    }

    private static WorldItemData HeadData()
    {
        return LanlaLinStorage.Instance.MasterHMDAndInputController.Head.WorldItem.Data;
    }
}
