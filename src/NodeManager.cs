/*
 * Builds, in Awake, one arc of empty transforms per entry of the serialized group list, each arc
 * centred on the start position at the group's radius and height, and hands those nodes out to
 * callers asking for a free place. OnValidate keeps the group list index-aligned with
 * e_NodeGroups, and Awake stamps each entry's group from its index, so lookups cast the enum
 * straight to a list index. This class only reads isOccupied on the nodes it returns. Start
 * resolves two transforms through UniqueObjectManager when they are not already set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;

/// <summary>
/// Generates arcs of position nodes around a start point,
/// one arc per node group, which enemies can occupy.
/// </summary>
public class NodeManager : MonoBehaviour
{
    public enum e_NodeGroups
    {
        Spawn,
        MidRangeLow,
        MidRangeMed,
        MidRangeHigh,
        LongRangeMed,
        LongRangeHigh
    }

    [TooltipAttribute("Extend this array by altering the enum within the code")]
    [SerializeField]
    List<NodeGroup> _nodeGroups;

    [SerializeField]
    UniqueObjectData extendPhase1CheckData;

    [SerializeField]
    UniqueObjectData RicksCarData;
    [HideInInspector]
    public Transform ricksCar;

    /// <summary>
    /// Assigned in Awake; the last instance to wake overwrites it.
    /// </summary>
    public static NodeManager Instance;

    [HideInInspector]
    public Node Phase1TriggerNode
    {
        get { return phase1TriggerNode; }
    }

    [SerializeField]
    int nodeDensity = 15;

    [RangeAttribute(1, 359)]
    [SerializeField]
    float spawnAngle = 140;

    [SerializeField]
    Transform startPosition;

    List<int> validIndexs = new List<int>();
    Node phase1TriggerNode = new Node();

    void Awake()
    {
        Instance = this;
        
        // initialize the node groups
        for(int i = 0; i < _nodeGroups.Count; i++)
        {
            // Overwrites whatever group was serialized, keeping entry i tied to enum value i.
            _nodeGroups[i].group = (e_NodeGroups)i;
            _nodeGroups[i].nodes = CreateNodeArray(_nodeGroups[i].radius, 
                                                   _nodeGroups[i].heightOffset,
                                                   _nodeGroups[i]);
        }
    }

    void Start()
    {
        // Either reference may already be assigned, in which case the lookup is skipped.
        if(phase1TriggerNode.tr == null)
        {
            phase1TriggerNode.tr = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<Transform>(extendPhase1CheckData);
        }

        if(ricksCar == null)
        {
            ricksCar = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<Transform>(RicksCarData);
        }   
    }

    List<Node> CreateNodeArray(float radius, float heightOffset, NodeGroup nGroup) 
    {
        // assign new parent transform to keep transform hierarchy organized
        GameObject newParent = new GameObject("NodeGroup: " + nGroup.group.ToString());
        newParent.transform.parent = transform;

        List<Node> nodes = new List<Node>();

        // create the nodes
        for(int i = 0; i < nodeDensity; i++)
        {
            Node newNode = new Node();
            newNode.tr = new GameObject("Node: " + i).transform;
            newNode.tr.parent = newParent.transform;
            newNode.index = i;
            // t runs from 0 up to (n-1)/n, so the last node stops one step short of +spawnAngle/2:
            // with 140 degrees and 15 nodes the nodes go from -70 to about 60.7 degrees in 9.33
            // degree steps.
            Vector3 newPosition;

            // lerp the degree that you want to spawn the enemies between the -(spawnAngle / 2) and spawnAngle / 2
            float lerpedDegree = Mathf.Lerp(-(spawnAngle / 2), (spawnAngle /2), ((float)i / (float)nodeDensity));

            // set x position based on degrees
            newPosition.x = startPosition.position.x + radius * Mathf.Sin(lerpedDegree * Mathf.Deg2Rad);
            // set height positions
            newPosition.y = startPosition.position.y + heightOffset;
            // set z position based on degrees
            newPosition.z = startPosition.position.z + radius * Mathf.Cos(lerpedDegree * Mathf.Deg2Rad);
            // Angle 0 lies along world +z from the start position and positive angles turn toward
            // +x; the start transform's rotation is not used.
            newNode.tr.position = newPosition;

            nodes.Add(newNode);
        }

        return nodes;
    }


    public e_NodeGroups GetRandomNodeGroup()
    {
        // The int overload of Random.Range excludes its upper bound, so this yields 1 to Count-1
        // and never Spawn.
        return (e_NodeGroups)UnityEngine.Random.Range(1, _nodeGroups.Count);
    }

    public e_NodeGroups GetRandomMediumNodeGroup()
    {
        // Yields 1 to 3, that is MidRangeLow, MidRangeMed or MidRangeHigh.
        return (e_NodeGroups)UnityEngine.Random.Range(1, (int)e_NodeGroups.MidRangeHigh+1);
    }

    public Node GetRandomUnoccupiedNode(e_NodeGroups nGroup)
    {
        // Gathers the indices of free nodes and picks one uniformly; with none free it warns and
        // returns any node, occupied or not.
        validIndexs.Clear();

        // get a random node out of the array that has not been occupied
        for(int i = 0; i < _nodeGroups[(int)nGroup].nodes.Count; i++) 
        {
            if(!_nodeGroups[(int)nGroup].nodes[i].isOccupied)
            {
                validIndexs.Add(i);
            }
        }

        int intToReturn;

        if(validIndexs.Count == 0)
        {
            Debug.LogWarning("All Nodes Are Filled! Too many enemies or something is broken");
            intToReturn = UnityEngine.Random.Range(0, _nodeGroups[(int)nGroup].nodes.Count);
        }
        else
        {
            intToReturn = validIndexs[(UnityEngine.Random.Range(0, validIndexs.Count))];
        }

        return _nodeGroups[(int)nGroup].nodes[intToReturn];
    }

    public Node GetUnoccupiedNodeByIndexOrNeighborNodes(e_NodeGroups nGroup, int index)
    {
        if (!NodeOccupied(nGroup, index))
            return _nodeGroups[(int)nGroup].nodes[index];

        // Widens the search one step per pass, testing the left neighbour before the right; j = 0
        // rechecks the index itself. Clamping pins out-of-range neighbours to the ends, so near an
        // edge the same end node is retested. Example: index 3 occupied with 2 and 4 free returns
        // 2.
        for (int j = 0; j < nodeDensity; j++)
        {
            int newIndexLeft = Mathf.Clamp(index - j, 0, nodeDensity - 1);
            int newIndexRight = Mathf.Clamp(index + j, 0, nodeDensity - 1);

            if (!NodeOccupied(nGroup, newIndexLeft))
            {
                return _nodeGroups[(int)nGroup].nodes[newIndexLeft];
            }

            if (!NodeOccupied(nGroup, newIndexRight))
            {
                return _nodeGroups[(int)nGroup].nodes[newIndexRight];
            }
        }

        Debug.LogWarning("Couldn't find any unoccupied nodes near same node. Moving ahead to a occupied node");
        // Falls back to the requested node even though it is occupied.
        return _nodeGroups[(int)nGroup].nodes[index];
    }

    public Node GetNodeByIndex(e_NodeGroups nGroup, int index)
    {
        return _nodeGroups[(int)nGroup].nodes[index];
    }

    bool NodeOccupied(e_NodeGroups nGroup, int index)
    {
        return _nodeGroups[(int)nGroup].nodes[index].isOccupied;
    }
    
    void OnValidate()
    {
        int enumCount = Enum.GetNames(typeof(e_NodeGroups)).Length;

        // Trims or pads the serialized list, one entry per pass, until it has exactly one entry
        // per enum value; added entries use NodeGroup defaults.
        while(_nodeGroups.Count != enumCount)
        {
            Debug.LogWarning("Extend the NogeGroups array by adding to the end of the enum in the code");

            if(_nodeGroups.Count > enumCount)
            {
                _nodeGroups.RemoveAt(_nodeGroups.Count - 1);
            }
            if(_nodeGroups.Count < enumCount)
            {
                NodeGroup newNodeGroup = new NodeGroup();
                newNodeGroup.group = (e_NodeGroups)_nodeGroups.Count;
                _nodeGroups.Add(newNodeGroup);
            }   
        }
        
        for(int i = 0; i < _nodeGroups.Count; i++)
        {
            _nodeGroups[i].group = (e_NodeGroups)i;
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(startPosition.position, 0.1f);

        // draw out the array of nodes
        if (Application.isPlaying)
        {
            for (int j = 0; j < _nodeGroups.Count - 1; j++)
            {
                Gizmos.color = _nodeGroups[j].debugColor;

                for (int i = 0; i < _nodeGroups[j].nodes.Count; i++)
                {
                    Gizmos.DrawSphere(_nodeGroups[j].nodes[i].tr.position, 0.1f);
                }
            }
        }
        else
        {
            // In edit mode the nodes do not exist yet, so each group's arc is drawn from its
            // radius and height instead.
            for (int j = 0; j < _nodeGroups.Count; j++)
            {
                Gizmos.color = _nodeGroups[j].debugColor;
                // draw out the circle that represents the array
                DrawCircleGizmos(startPosition.position,
                                 _nodeGroups[j].radius,
                                 _nodeGroups[j].heightOffset);
            }
        }

    }

    /// <summary>
    /// Samples 30 points across the same angle span as CreateNodeArray and joins neighbours with 29
    /// segments, giving an open arc rather than a full circle.
    /// </summary>
    void DrawCircleGizmos(Vector3 position, float radius, float offSetHeight = 0)
    {
        List<Vector3> points = new List<Vector3>();

        int numPoints = 30;

        // create the points
        for (int i = 0; i < numPoints; i++)
        {
            Vector3 newPosition;

            // lerp the degree that you want to spawn the enemies between the -(spawnAngle / 2) and spawnAngle / 2
            float lerpedDegree = Mathf.Lerp(-(spawnAngle / 2), (spawnAngle / 2), ((float)i / 30));

            // set x position based on degrees
            newPosition.x = position.x + radius * Mathf.Sin(lerpedDegree * Mathf.Deg2Rad);
            // set height positions
            newPosition.y = position.y + offSetHeight;
            // set z position based on degrees
            newPosition.z = position.z + radius * Mathf.Cos(lerpedDegree * Mathf.Deg2Rad);
            
            points.Add(newPosition);
        }

        // draw out the node frequency
        for(int i = 0; i < points.Count; i++)
        {
            if(i + 1 < points.Count)
            {
                Gizmos.DrawLine(points[i], points[i + 1]);
            }
        }

    }


    /// <summary>
    /// Inspector-facing settings for one arc; nodes is filled at runtime by Awake.
    /// </summary>
    [Serializable]
    public class NodeGroup
    {
        public e_NodeGroups group;
        public Color debugColor = Color.white;
        [HideInInspector]
        public List<Node> nodes;
        public float radius = 6f;
        public float heightOffset = 4f;
    }
    
    /// <summary>
    /// One generated position; index is its slot in the group's list, which the neighbour search in
    /// GetUnoccupiedNodeByIndexOrNeighborNodes relies on.
    /// </summary>
    [Serializable]
    public class Node
    {
        public Transform tr;
        public int index;
        public bool isOccupied;
    }

}
