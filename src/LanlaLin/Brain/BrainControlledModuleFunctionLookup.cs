/*
 * Builds a name-to-method table of the public instance methods declared directly on a type whose
 * first parameter is a BrainEffectInstance, so effects can be matched to module methods by name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace LanlaLin.Brain
{
    public class BrainControlledModuleFunctionLookup
    {
        public Dictionary<string, MethodInfo> Functions = new Dictionary<string, MethodInfo>();
        public Type ClassType { get; private set; }

        public BrainControlledModuleFunctionLookup (Type _classType)
        {
            ClassType = _classType;

            MethodInfo[] methods = ClassType.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

            for (int i = 0; i < methods.Length; i++)
            {
                bool isValid = true;

                ParameterInfo[] parameters = methods[i].GetParameters();
                if (parameters.Length == 0)
                {
                    isValid = false;
                }
                else if (parameters[0].ParameterType != typeof(BrainEffectInstance))
                {
                    isValid = false;
                }

                if (isValid)
                {
                    // Parameterless, inherited and otherwise-typed methods are skipped, while e.g.
                    // FadeOut(BrainEffectInstance, float) is kept. When overloads share a name,
                    // the last one enumerated wins.
                    Functions[methods[i].Name] = methods[i];
                }
            }
        }
    }
}
