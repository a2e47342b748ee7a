/*
 * Gathers the names of world events in the brain-instructions format from Resources, and builds a
 * reflection-based function lookup for each module class. It also finds which node or brain status
 * owns a given effect or node by scanning every registered instance. The scans return the first
 * match, or null when BrainManager has no instance or nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LanlaLin.Audio;
using UnityEngine;

namespace LanlaLin.Brain
{
    public class BrainHelper
    {
        public BrainHelper()
        {
        }
        
        /// <summary>
        /// Loads all WorldEventData assets from the Resources root and keeps the names of those in
        /// the BrainInstructionsEvent format, in load order; duplicate names are kept.
        /// </summary>
        public static string[] GetAllBrainEventNames()
        {
            List<string> allNames = new List<string>(); 

            WorldEventData[] worldEvents = Resources.LoadAll<WorldEventData>(string.Empty);
            for (int i = 0; i < worldEvents.Length; i++)
            {
                if (worldEvents[i].FormatType == WorldEventData.FormatTypes.BrainInstructionsEvent)
                {
                    allNames.Add(worldEvents[i].WorldEventName);
                }
            }

            return allNames.ToArray();
        }

        /// <summary>
        /// Finds every type in BrainControlledModule's own assembly that derives from it, directly
        /// or indirectly, with the base class itself excluded. Each lookup is keyed by full type
        /// name, e.g. "LanlaLin.Brain.BrainControlledModule_Audio".
        /// </summary>
        public static Dictionary<string, BrainControlledModuleFunctionLookup> GetModuleClassFunctionLookup()
        {
            Dictionary<string, BrainControlledModuleFunctionLookup> dict = new Dictionary<string, BrainControlledModuleFunctionLookup>();

            Type moduleBaseType = typeof(BrainControlledModule);
            Assembly assembly = moduleBaseType.Assembly;
            IEnumerable<Type> brainModuleTypes = assembly.GetTypes().Where(t => t.IsSubclassOf(moduleBaseType));
            foreach (var moduleType in brainModuleTypes)
            {
                dict[moduleType.ToString()] = new BrainControlledModuleFunctionLookup(moduleType);
            }

            return dict;
        }

        /// <summary>
        /// Linear search over every registered instance, brain and node, returning the first node
        /// whose effect list contains the effect. The no_instantiate_instance check lets the method
        /// return null when no BrainManager exists, before Instance is touched.
        /// </summary>
        public static BrainNodeStatusController GetParentNodeStatusOfEffectInstance(BrainEffectInstance effect)
        {
            if (BrainManager.no_instantiate_instance != null)
            {
                for (int i = 0; i < BrainManager.Instance.RegisteredInstanceStatusControllers.Count; i++)
                {
                    for (int j = 0; j < BrainManager.Instance.RegisteredInstanceStatusControllers[i].AllContainedBrainStatuses.Count; j++)
                    {
                        BrainDataStatusController dataStatus =
                            BrainManager.Instance.RegisteredInstanceStatusControllers[i].AllContainedBrainStatuses[j];
                        for (int k = 0; k < dataStatus.NodeStatusControllers.Length; k++)
                        {
                            if (dataStatus.NodeStatusControllers[k].EffectStatusControllersList.Contains(effect))
                            {
                                return dataStatus.NodeStatusControllers[k];
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan one level up: returns the first brain status whose node array contains this
        /// node, or null if none does.
        /// </summary>
        public static BrainDataStatusController GetParentBrainStatusOfNodeStatus(BrainNodeStatusController node)
        {
            if (BrainManager.no_instantiate_instance != null)
            {
                for (int i = 0; i < BrainManager.Instance.RegisteredInstanceStatusControllers.Count; i++)
                {
                    for (int j = 0; j < BrainManager.Instance.RegisteredInstanceStatusControllers[i].AllContainedBrainStatuses.Count; j++)
                    {
                        BrainDataStatusController dataStatus =
                            BrainManager.Instance.RegisteredInstanceStatusControllers[i].AllContainedBrainStatuses[j];
                        if (dataStatus.NodeStatusControllers.Contains(node))
                        {
                            return dataStatus;
                        }
                    }
                }
            }
            return null;
        }
    }
}
