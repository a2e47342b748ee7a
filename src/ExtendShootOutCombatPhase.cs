/*
 * Watches a trigger volume; when a rigidbody carrying an EnemyController enters, it reports an
 * activation event for the configured item to WorldEventsManager and deactivates that enemy two
 * seconds later. Subscribing in OnEnable and unsubscribing in OnDisable keeps the handler attached
 * only while the component is enabled.
 */
using LanlaLin;
using System.Collections;
using UnityEngine;

public class ExtendShootOutCombatPhase : MonoBehaviour
{
    [SerializeField]
    private WorldItemData extendPhase1Data;
    [SerializeField]
    private RigidbodyEnterExitTriggerEvents rigidbodyEnterExitTriggerEvents;
    [SerializeField]
    private WorldItemData[] validItems;

    private void OnEnable()
    {
        rigidbodyEnterExitTriggerEvents.OnRigidbodyEnterTrigger += RigidbodyEnterExitTriggerEvents_OnRigidbodyEnterTrigger;
    }

    private void OnDisable()
    {
        rigidbodyEnterExitTriggerEvents.OnRigidbodyEnterTrigger -= RigidbodyEnterExitTriggerEvents_OnRigidbodyEnterTrigger;
    }

    private void RigidbodyEnterExitTriggerEvents_OnRigidbodyEnterTrigger(Rigidbody _rigidbody)
    {
        if (_rigidbody)
        {
            EnemyController ec = _rigidbody.GetComponent<EnemyController>();
            if (ec)
            {
                StartCoroutine(TempDisableEnemy(ec));

                TriggerPhase1Extension();
            }
        }
    }

    private void TriggerPhase1Extension()
    {
        WorldEventsManager.Instance.EventOccurredSingleItem(extendPhase1Data, "ACTIVATED");
    }

    /// <summary>
    /// The coroutine runs on this component, so deactivating this object before the two seconds
    /// pass stops the deactivation.
    /// </summary>
    private IEnumerator TempDisableEnemy(EnemyController enemy)
    {
        yield return new WaitForSeconds(2f);
        enemy.gameObject.SetActive(false);
    }
}
