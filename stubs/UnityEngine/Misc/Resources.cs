// Stand-in for the engine's Resources: loads the assets under a Resources folder beside the build; data assets from JSON, art as blank placeholders.
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    // A file <path>.json holds {"type":"Full.Type.Name","fields":{"name":value,...}}: a ScriptableObject type gives a
    // data asset, a Component type a prefab carrying that component. Any other file <path>.<ext> is a blank asset
    // of the kind its extension names (.png a Texture2D or Sprite, .wav an AudioClip, .prefab a GameObject, .mat a
    // Material, .anim an AnimationClip, .txt/.bytes a TextAsset with the file's contents, .placeholder the type asked for).
    public static class Resources
    {
        const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, string> artTypes = new Dictionary<string, string>
        {
            { ".png", "Texture2D" }, { ".jpg", "Texture2D" }, { ".jpeg", "Texture2D" }, { ".tga", "Texture2D" }, { ".psd", "Texture2D" },
            { ".tif", "Texture2D" }, { ".bmp", "Texture2D" }, { ".exr", "Texture2D" }, { ".wav", "AudioClip" }, { ".mp3", "AudioClip" },
            { ".ogg", "AudioClip" }, { ".aif", "AudioClip" }, { ".aiff", "AudioClip" }, { ".prefab", "GameObject" },
            { ".mat", "Material" }, { ".anim", "AnimationClip" }, { ".txt", "TextAsset" }, { ".bytes", "TextAsset" }
        };
        static GameObject prefabRoot;

        internal static bool IsAssetRoot(GameObject go)
        {
            return ReferenceEquals(go, prefabRoot);
        }

        // GAME_RESOURCES may name another folder, e.g. for tests.
        static string Root
        {
            get { return Environment.GetEnvironmentVariable("GAME_RESOURCES") ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string full = Path.Combine(Root, path);
            string dir = Path.GetDirectoryName(full);
            string fileName = Path.GetFileName(full);
            if (fileName.Length == 0 || !Directory.Exists(dir))
            {
                return null;
            }
            foreach (string file in Directory.GetFiles(dir, fileName + ".*").OrderBy(f => f, StringComparer.Ordinal))
            {
                if (Path.GetFileNameWithoutExtension(file) == fileName)
                {
                    Object asset = LoadFile(file, systemTypeInstance);
                    if (asset != null)
                    {
                        return asset;
                    }
                }
            }
            return null;
        }

        public static Object[] LoadAll(string path)
        {
            return LoadAll(path, typeof(Object));
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return LoadAll(path, typeof(T)).Cast<T>().ToArray();
        }

        // Every asset of the type in the folder and its subfolders.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir))
            {
                Object single = Load(path, systemTypeInstance);
                return single == null ? new Object[0] : new[] { single };
            }
            List<Object> found = new List<Object>();
            foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                Object asset = LoadFile(file, systemTypeInstance);
                if (asset != null)
                {
                    found.Add(asset);
                }
            }
            return found.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Completes at once and unloads nothing, since no entry is ever taken out of the
            // cache. In the engine the operation finishes over later frames and unloads assets
            // that nothing references.
            AsyncOperation op = new AsyncOperation();
            op.Finish();
            return op;
        }

        // The asset of one file if it is of the type asked for (a prefab's component for a component type), else null.
        static Object LoadFile(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            Type made;
            // A .json file that names a type becomes an asset of that type, whereas the engine
            // loads any .json file under Resources as a TextAsset.
            if (ext == ".json")
            {
                // A JSON file without a type is plain text, as in the engine.
                JsonElement typeName;
                made = ReadDocument(file).RootElement.TryGetProperty("type", out typeName) ? FindType(typeName.GetString()) : typeof(TextAsset);
            }
            else
            {
                string artName;
                made = ext == ".placeholder" ? type : artTypes.TryGetValue(ext, out artName) ? typeof(Object).Assembly.GetType("UnityEngine." + artName) : null;
                if (made != null && made.Name == "Texture2D" && type.Name == "Sprite" && type.Assembly == made.Assembly)
                {
                    made = type;
                }
            }
            if (made == null || made.IsAbstract || made == typeof(Object))
            {
                return null;
            }
            bool prefab = typeof(Component).IsAssignableFrom(made) || made == typeof(GameObject);
            if (!type.IsAssignableFrom(made) && !(prefab && (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))))
            {
                return null;
            }
            string key = file + "|" + made.FullName;
            Object asset;
            if (!cache.TryGetValue(key, out asset) || asset == null)
            {
                asset = Create(file, ext, made, key);
            }
            if (asset is GameObject && typeof(Component).IsAssignableFrom(type))
            {
                return ((GameObject)asset).GetComponent(type);
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        static Object Create(string file, string ext, Type type, string key)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            if (type == typeof(TextAsset))
            {
                return cache[key] = new TextAsset(File.ReadAllBytes(file)) { name = name };
            }
            Object asset;
            Component component = null;
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
            {
                GameObject go = NewPrefab(name);
                if (type != typeof(GameObject))
                {
                    component = type == typeof(Transform) ? go.transform : go.GetComponent(type) ?? go.CreateComponentSilently(type);
                }
                asset = go;
            }
            else if (ext == ".json")
            {
                asset = (Object)Activator.CreateInstance(type, true);
            }
            else
            {
                // An art file becomes a blank object built from its type alone, and the file's
                // pixels or samples are never read. The engine instead loads the content imported
                // from the file.
                asset = Construct(type, name);
                if (asset == null)
                {
                    Debug.LogWarning("Resources: no placeholder could be made for " + file);
                    return null;
                }
            }
            asset.name = name;
            cache[key] = asset;
            if (ext == ".json")
            {
                JsonElement fields;
                if (ReadDocument(file).RootElement.TryGetProperty("fields", out fields))
                {
                    Fill(component ?? (object)asset, fields);
                }
                Cloner.InitSerializedDefaults(component ?? (object)asset);
                if (asset is ScriptableObject)
                {
                    EngineLoop.WakeAsset((ScriptableObject)asset);
                }
            }
            return asset;
        }

        // A prefab lives under an inactive root, so it is neither found nor run until Instantiate copies it.
        static GameObject NewPrefab(string name)
        {
            if (prefabRoot == null)
            {
                prefabRoot = new GameObject("Resources");
                prefabRoot.hideFlags = HideFlags.HideAndDontSave;
                Object.DontDestroyOnLoad(prefabRoot);
                prefabRoot.SetActive(false);
            }
            GameObject go = new GameObject(name);
            go.transform.SetParent(prefabRoot.transform, false);
            return go;
        }

        // A blank engine asset: from its static Create, else its parameterless or smallest constructor, with plain arguments.
        static Object Construct(Type type, string name)
        {
            try
            {
                MethodBase maker = type.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.Name == "Create" && type.IsAssignableFrom(m.ReturnType)).OrderBy(m => m.GetParameters().Length).FirstOrDefault() as MethodBase
                    ?? type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                    ?? type.GetConstructors().OrderBy(c => c.GetParameters().Length).FirstOrDefault();
                if (maker == null)
                {
                    return null;
                }
                object[] args = maker.GetParameters().Select(p => Argument(p, name)).ToArray();
                return (Object)(maker is ConstructorInfo ? ((ConstructorInfo)maker).Invoke(args) : maker.Invoke(null, args));
            }
            catch (Exception e) when (e is TargetInvocationException || e is ArgumentException || e is InvalidCastException)
            {
                return null;
            }
        }

        static object Argument(ParameterInfo p, string name)
        {
            Type t = p.ParameterType;
            if (p.HasDefaultValue)
            {
                return p.DefaultValue;
            }
            if (t == typeof(string))
            {
                return name;
            }
            if (t == typeof(int))
            {
                // An audio clip of one second.
                return p.Name == "frequency" || p.Name == "lengthSamples" ? 44100 : 1;
            }
            if (t == typeof(float))
            {
                return 1f;
            }
            if (t == typeof(Rect))
            {
                return new Rect(0f, 0f, 1f, 1f);
            }
            if (t == typeof(Vector2))
            {
                return new Vector2(0.5f, 0.5f);
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                return t.IsAbstract ? null : Construct(t, name);
            }
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        static JsonDocument ReadDocument(string file)
        {
            return JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
        }

        static Type FindType(string fullName)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(fullName);
                if (t != null)
                {
                    return t;
                }
            }
            Debug.LogError("Resources: unknown asset type " + fullName);
            return null;
        }

        // Sets the serialized fields (public or [SerializeField]) named in the JSON object; a settable property of
        // the same name serves for engine values such as Rect.
        static void Fill(object target, JsonElement fields)
        {
            Type type = target.GetType();
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                FieldInfo field = null;
                for (Type t = type; t != null && field == null; t = t.BaseType)
                {
                    field = t.GetField(p.Name, InstanceFields);
                }
                if (field != null && (field.Attributes & FieldAttributes.NotSerialized) == 0 && (field.IsPublic || field.IsDefined(typeof(SerializeField), true)))
                {
                    field.SetValue(target, Value(p.Value, field.FieldType));
                    continue;
                }
                PropertyInfo property = type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(target, Value(p.Value, property.PropertyType));
                    continue;
                }
                Debug.LogWarning("Resources: " + type.FullName + " has no serialized field " + p.Name);
            }
        }

        static object Value(JsonElement v, Type t)
        {
            if (v.ValueKind == JsonValueKind.Null)
            {
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            if (t == typeof(string))
            {
                return v.GetString();
            }
            if (t.IsEnum)
            {
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
            }
            if (t == typeof(char))
            {
                return v.GetString()[0];
            }
            if (t.IsPrimitive || t == typeof(decimal))
            {
                return Convert.ChangeType(v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText(), t, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                // A reference to another asset, by its Resources path.
                Object asset = Load(v.GetString(), t);
                if (asset == null)
                {
                    Debug.LogWarning("Resources: no " + t.Name + " at " + v.GetString());
                }
                return asset;
            }
            if (t.IsArray)
            {
                JsonElement[] items = v.EnumerateArray().ToArray();
                Array array = Array.CreateInstance(t.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++)
                {
                    array.SetValue(Value(items[i], t.GetElementType()), i);
                }
                return array;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (JsonElement item in v.EnumerateArray())
                {
                    list.Add(Value(item, t.GetGenericArguments()[0]));
                }
                return list;
            }
            object value = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            Fill(value, v);
            Cloner.InitSerializedDefaults(value);
            return value;
        }
    }
}
