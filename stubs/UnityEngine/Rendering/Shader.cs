// Stand-in for the engine's Shader: a named shader, property ids and global values that are kept; nothing is compiled.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shadersByName = new Dictionary<string, Shader>();
        // Global values are kept for the shaders that would read them.
        static readonly Dictionary<int, Vector4> globalVectors = new Dictionary<int, Vector4>();
        static readonly Dictionary<int, Texture> globalTextures = new Dictionary<int, Texture>();

        Shader()
        {
        }

        // No shader source is compiled here, so every name stands for a shader; the same name gives the same object.
        public static Shader Find(string name)
        {
            Shader shader;
            if (!shadersByName.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader();
                shader.name = name;
                shadersByName[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!propertyIds.TryGetValue(name, out id))
            {
                id = propertyIds.Count + 1;
                propertyIds[name] = id;
            }
            return id;
        }

        public static void SetGlobalVector(int nameID, Vector4 value)
        {
            globalVectors[nameID] = value;
        }

        public static void SetGlobalTexture(string name, Texture value)
        {
            globalTextures[PropertyToID(name)] = value;
        }
    }
}
