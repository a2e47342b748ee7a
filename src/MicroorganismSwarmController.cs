using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the agents and the list of items offered to them, pairs free agents with items, and clears
/// targets when an item goes away.
/// </summary>
public class MicroorganismSwarmController : MonoBehaviour
{
    [SerializeField]
    private int numAgents = 10;
    [SerializeField]
    private SwarmAgentController swarmAgentPrefab;

    private BoxCollider boundingBox;

    private List<LanlaLin.PickupableItem> edibleItems;

    private List<SwarmAgentController> swarmAgents;

    /// <summary>
    /// SetBoundingBox must be called before Start runs, because every spawned agent reads
    /// boundingBox.bounds.
    /// </summary>
    private void Start()
    {
        swarmAgents = new List<SwarmAgentController>();
        edibleItems = new List<LanlaLin.PickupableItem>();

        for (int i = 0; i < numAgents; ++i)
        {
            SpawnNewAgent(transform);
        }
    }

    /// <summary>
    /// Loop through the list of edible items.
    /// Assign them as targets for any free agents.
    /// </summary>
    private void UpdateAgentTargets()
    {
        // Each item goes to the first agent with neither a target nor an absorbed item. With no
        // free agent the item waits in the list until the next add or remove runs another pass.
        for (int i = 0; i < edibleItems.Count; ++i)
        {
            for (int j = 0; j < swarmAgents.Count; ++j)
            {
                // SwarmAgentController never clears HasAbsorbedItem, so an agent that has absorbed
                // once is not handed a target here again.
                if (!swarmAgents[j].HasTargetItem && !swarmAgents[j].HasAbsorbedItem)
                {
                    swarmAgents[j].SetTargetItem(edibleItems[i]);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Called when an agent notifies the controller that its
    /// desired target has entered its collection zone.
    /// </summary>
    /// <param name="swarmAgent"></param>
    /// <param name="pickupable"></param>
    private void OnAgentAbsorbedDesiredObject(SwarmAgentController swarmAgent, LanlaLin.PickupableItem pickupable)
    {
        // Dropping the item clears the target of every other agent chasing it, and they fall back
        // to idling.
        RemoveEdibleItem(pickupable);
    }

    #region Adding/Removing Edible Items
    /// <summary>
    /// Add a pickupable and try to find an agent to target it
    /// </summary>
    /// <param name="newPickupable"></param>
    public void AddEdibleItem(LanlaLin.PickupableItem newPickupable)
    {
        // Re-adding an item already offered is ignored and runs no assignment pass.
        if (!edibleItems.Contains(newPickupable))
        {
            edibleItems.Add(newPickupable);

            UpdateAgentTargets();
        }
    }

    /// <summary>
    /// Remove a pickupable item, pull the agent off as its target, update target assignments
    /// </summary>
    /// <param name="newPickupable"></param>
    public void RemoveEdibleItem(LanlaLin.PickupableItem newPickupable)
    {
        if (edibleItems.Contains(newPickupable))
        {
            // The item leaves the list before reassignment, otherwise UpdateAgentTargets could
            // hand it straight back out.
            edibleItems.Remove(newPickupable);

            RemoveAgentTarget(newPickupable);

            UpdateAgentTargets();
        }
    }
    #endregion

    #region Swarm Agent List Management
    /// <summary>
    /// Create a new Microorganism game object, set correct parent, subscribe to its events, give it boundaries,
    /// add it to the list (to be given a target when ready)
    /// </summary>
    /// <param name="spawnPoint"></param>
    private void SpawnNewAgent(Transform spawnPoint)
    {
        SwarmAgentController newAgent = Instantiate(swarmAgentPrefab, spawnPoint.position, spawnPoint.rotation) as SwarmAgentController;
        newAgent.transform.parent = transform;

        // Subscribe to agent's absorption events
        newAgent.OnAbsorbedDesiredObject += OnAgentAbsorbedDesiredObject;

        // Assign dimensional boundaries to new agents
        newAgent.SetBounds(boundingBox.bounds);

        // New agents start with no target and only get one on the next item add or remove.
        swarmAgents.Add(newAgent);
    }

    /// <summary>
    /// Loops through all of the swarm agent targets. If one of them is equal to the one destroyed
    /// the agent is informed it has no more target
    /// </summary>
    /// <param name="removedTarget"></param>
    private void RemoveAgentTarget(LanlaLin.PickupableItem removedTarget)
    {
        for (int i = 0; i < swarmAgents.Count; ++i)
        {
            if (swarmAgents[i].GetTargetItem() == removedTarget)
            {
                swarmAgents[i].SetTargetItem(null);
            }
        }
    }
    #endregion

    public void SetBoundingBox(BoxCollider bounds)
    {
        boundingBox = bounds;
    }
}
