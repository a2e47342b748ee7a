// Stand-in for the engine's Material: a shader and its property values (kept by property id), copied as the engine copies them; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        [Serializable]
        struct Property
        {
            public int id;
            public Vector4 value;
            public Texture texture;
        }

        Shader shaderRef;
        List<Property> properties = new List<Property>();
        int customRenderQueue = -1;

        // A new material starts as the standard shader does: white main colour.
        public Material(Shader shader)
        {
            shaderRef = shader;
            name = "";
            SetColor("_Color", Color.white);
        }

        public Material(Material source)
        {
            shaderRef = source.shaderRef;
            name = source.name;
            properties = new List<Property>(source.properties);
            customRenderQueue = source.customRenderQueue;
        }

        // A material always has a shader: without one the engine shows its error shader.
        public Shader shader
        {
            get { return shaderRef != null ? shaderRef : Shader.Find("Hidden/InternalErrorShader"); }
            set { shaderRef = value; }
        }

        // -1 means the shader's queue, Geometry (2000).
        public int renderQueue
        {
            // Every shader gives 2000 here, while Unity returns the shader's own queue;
            // Transparent shaders, for example, use 3000.
            get { return customRenderQueue < 0 ? 2000 : customRenderQueue; }
            set { customRenderQueue = value; }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        // The engine keeps a texture's scale and offset together in <name>_ST as (scale.x, scale.y, offset.x, offset.y).
        public Vector2 mainTextureOffset
        {
            get { Vector4 st = TextureST("_MainTex"); return new Vector2(st.z, st.w); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { Vector4 st = TextureST("_MainTex"); return new Vector2(st.x, st.y); }
            set { Vector4 st = TextureST("_MainTex"); SetVector("_MainTex_ST", new Vector4(value.x, value.y, st.z, st.w)); }
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            Vector4 st = TextureST(name);
            SetVector(name + "_ST", new Vector4(st.x, st.y, value.x, value.y));
        }

        Vector4 TextureST(string textureName)
        {
            int id = Shader.PropertyToID(textureName + "_ST");
            return HasProperty(id) ? GetVector(id) : new Vector4(1f, 1f, 0f, 0f);
        }

        int IndexOf(int id)
        {
            return properties.FindIndex(p => p.id == id);
        }

        void Set(int id, Vector4 value, Texture texture)
        {
            Property p = new Property { id = id, value = value, texture = texture };
            int i = IndexOf(id);
            if (i < 0)
            {
                properties.Add(p);
            }
            else
            {
                properties[i] = p;
            }
        }

        Property Get(int id)
        {
            int i = IndexOf(id);
            return i < 0 ? default(Property) : properties[i];
        }

        public bool HasProperty(int nameID)
        {
            // This is true only for properties set on this material, by a setter or by the copy
            // constructor. Unity's HasProperty checks the shader's declared properties instead, so
            // a name the shader declares but nobody has set returns true there and false here.
            return IndexOf(nameID) >= 0;
        }

        public bool HasProperty(string name)
        {
            return HasProperty(Shader.PropertyToID(name));
        }

        public void SetColor(int nameID, Color value)
        {
            Set(nameID, value, null);
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }

        public Color GetColor(int nameID)
        {
            return Get(nameID).value;
        }

        public Color GetColor(string name)
        {
            return GetColor(Shader.PropertyToID(name));
        }

        public void SetVector(int nameID, Vector4 value)
        {
            Set(nameID, value, null);
        }

        public void SetVector(string name, Vector4 value)
        {
            SetVector(Shader.PropertyToID(name), value);
        }

        public Vector4 GetVector(int nameID)
        {
            return Get(nameID).value;
        }

        public void SetFloat(int nameID, float value)
        {
            Set(nameID, new Vector4(value, 0f, 0f, 0f), null);
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public float GetFloat(int nameID)
        {
            return Get(nameID).value.x;
        }

        public float GetFloat(string name)
        {
            return GetFloat(Shader.PropertyToID(name));
        }

        // The engine stores integer properties as floats.
        public void SetInt(string name, int value)
        {
            SetFloat(name, value);
        }

        public void SetTexture(int nameID, Texture value)
        {
            Set(nameID, Vector4.zero, value);
        }

        public void SetTexture(string name, Texture value)
        {
            SetTexture(Shader.PropertyToID(name), value);
        }

        public Texture GetTexture(string name)
        {
            return Get(Shader.PropertyToID(name)).texture;
        }
    }
}
