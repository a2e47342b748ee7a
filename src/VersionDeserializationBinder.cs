/*
 * Resolves deserialized type names against the currently executing assembly, whatever assembly
 * name the serialized data records.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

public sealed class VersionDeserializationBinder : SerializationBinder 
{
    public override Type BindToType(string assemblyName, string typeName)
    {
        // If either name is empty it returns null, and Type.GetType also returns null when no type
        // matches.
        if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName))
        {
            Type typeToDeserialize = null;
            assemblyName = Assembly.GetExecutingAssembly().FullName;
            typeToDeserialize = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
            return typeToDeserialize;
        }
        return null;
    }
}
