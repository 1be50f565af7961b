// Stand-in for UnityEngine.Resources, TextAsset and ScriptableObject: data files under Resources/ and placeholder prefabs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal string m_Text;
        public string text { get { return m_Text; } }
    }

    public class ScriptableObject : Object { }

    // Assets come from the Resources folder beside the engine (GAME_RESOURCES overrides it):
    // TextAsset = <path>.txt or .json; a ScriptableObject or RuntimeAnimatorController = <path>.json;
    // a GameObject = a placeholder prefab (never null, so Dummy and missing level prefabs load too);
    // other asset types (AudioClip, Font, Sprite, ...) = a blank asset named after the path.
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();
        static Dictionary<string, Type> s_GameTypes;
        static int s_AssemblyCount;

        internal static string Root
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_RESOURCES");
                return string.IsNullOrEmpty(dir) ? Path.Combine(AppContext.BaseDirectory, "Resources") : dir;
            }
        }

        // The untyped calls cast with `as`: fonts under Fonts/; data (tables, tutorial scripts) outside UI/ is text;
        // under UI/ a data file with no game type of its name is an animator controller, the rest are prefabs.
        public static Object Load(string path)
        {
            Type kind;
            if (path.StartsWith("Fonts/")) kind = typeof(Font);
            else if (!path.StartsWith("UI/")) kind = typeof(TextAsset);
            else if (ReadText(path) != null && GameType(LastSegment(path)) == null) kind = typeof(RuntimeAnimatorController);
            else kind = typeof(GameObject);
            return Load(path, kind);
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            string dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
            {
                var files = new List<string>(Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories));
                files.Sort(StringComparer.Ordinal);
                foreach (string f in files)
                {
                    string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
                    if (Load<T>(rel.Substring(0, rel.Length - 5)) is T t) list.Add(t);
                }
            }
            return list.ToArray();
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest(Load(path, typeof(T))); }
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        internal static void Clear() { s_Cache.Clear(); }

        static string LastSegment(string path) { return path.Substring(path.LastIndexOf('/') + 1); }

        static string ReadText(string path)
        {
            foreach (string ext in new[] { ".txt", ".json" })
            {
                string f = Path.Combine(Root, path + ext);
                if (File.Exists(f)) return File.ReadAllText(f);
            }
            return null;
        }

        static Object Load(string path, Type type)
        {
            path = path.Replace('\\', '/');
            if (s_Cache.TryGetValue((path, type), out Object cached) && cached) return cached;
            Object asset;
            if (type == typeof(GameObject)) asset = Placeholder(path);
            else if (type == typeof(TextAsset) || typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(RuntimeAnimatorController))
            {
                string text = ReadText(path);
                if (text == null) return null;
                if (type == typeof(TextAsset)) asset = new TextAsset { m_Text = text };
                else if (type == typeof(RuntimeAnimatorController)) asset = RuntimeAnimatorController.FromJson(text);
                else asset = JsonUtility.ReadAsset(text, type);
            }
            else if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
            else asset = (Object)Object.New(type);
            if (!(asset is GameObject)) asset.name = LastSegment(path);
            s_Cache[(path, type)] = asset;
            return asset;
        }

        // The game's MonoBehaviour named like the prefab, if any (looked up over the loaded assemblies).
        static Type GameType(string name)
        {
            Assembly[] all = AppDomain.CurrentDomain.GetAssemblies();
            if (s_GameTypes == null || s_AssemblyCount != all.Length)
            {
                s_GameTypes = new Dictionary<string, Type>();
                s_AssemblyCount = all.Length;
                foreach (Assembly a in all)
                {
                    if (a.IsDynamic || a == typeof(Object).Assembly) continue;
                    Type[] types;
                    try { types = a.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { types = e.Types; }
                    foreach (Type t in types)
                        if (t != null && !t.IsAbstract && typeof(MonoBehaviour).IsAssignableFrom(t)) s_GameTypes[t.Name] = t;
                }
            }
            return s_GameTypes.TryGetValue(name, out Type found) ? found : null;
        }

        // A prefab stand-in: a GameObject named like the path's last segment, with the game's MonoBehaviour of that
        // name whose null serialized Unity-object fields get blank placeholders. UI/ prefabs use RectTransforms.
        static GameObject Placeholder(string path)
        {
            bool ui = path.StartsWith("UI/");
            GameObject go = PrefabObject(LastSegment(path), null, ui);
            Type t = GameType(go.name);
            if (t != null) Fill(go.AddComponent(t), ui, 0);
            Describe(go, path, ui);
            var controller = Load<RuntimeAnimatorController>(path);
            if (controller != null)
            {
                if (go.GetComponent<Animator>() == null) go.AddComponent<Animator>();
                foreach (Animator a in go.GetComponentsInChildren<Animator>(true))
                    if (a.runtimeAnimatorController == null) a.runtimeAnimatorController = controller;
            }
            return go;
        }

        // The parts of a prefab that the code finds by name or type, from "<path>.prefab": one line a node,
        // "child/path: Component Component" (an empty path is the root); the components are game or engine types, or "inactive".
        static void Describe(GameObject go, string path, bool ui)
        {
            string file = Path.Combine(Root, path + ".prefab");
            if (!File.Exists(file)) return;
            foreach (string line in File.ReadAllLines(file))
            {
                int colon = line.IndexOf(':');
                if (colon < 0) colon = line.IndexOf('=');
                if (colon < 0) continue;
                string[] at = line.Substring(0, colon).Split('#');
                Transform node = go.transform;
                foreach (string part in at[0].Split('/', StringSplitOptions.RemoveEmptyEntries))
                {
                    // A field's placeholder named in a child path moves under that node.
                    Transform child = node.Find(part) ?? go.transform.Find(part);
                    if (child != null) child.SetParent(node, false);
                    node = child ?? PrefabObject(part, node, ui).transform;
                }
                string[] names = line.Substring(colon + 1).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (line[colon] == '=')
                {
                    // "node#field = value" sets a value the inspector holds (enum, string, number, bool).
                    foreach (Component owner in node.gameObject.GetComponents<Component>())
                    {
                        FieldInfo f = owner.GetType().GetField(at[1].Trim(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        if (f != null) f.SetValue(owner, f.FieldType.IsEnum ? Enum.Parse(f.FieldType, names[0]) : Convert.ChangeType(names[0], f.FieldType, System.Globalization.CultureInfo.InvariantCulture));
                    }
                    continue;
                }
                if (at.Length > 1)
                {
                    // "node#field: N Type" fills the array field with N children holding Type; "node#field: N" with N blank values.
                    foreach (Component owner in node.gameObject.GetComponents<Component>())
                    {
                        FieldInfo f = owner.GetType().GetField(at[1], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        if (f == null) continue;
                        Array items = Array.CreateInstance(f.FieldType.GetElementType(), int.Parse(names[0]));
                        for (int i = 0; i < items.Length; i++)
                            items.SetValue(names.Length > 1 ? PrefabObject(at[1] + i, node, ui).AddComponent(ComponentType(names[1])) : Activator.CreateInstance(items.GetType().GetElementType()), i);
                        f.SetValue(owner, items);
                    }
                    continue;
                }
                foreach (string name in names)
                {
                    // "inactive" starts the node inactive, as a hidden part of the prefab.
                    if (name == "inactive") { node.gameObject.m_ActiveSelf = false; continue; }
                    Type ct = ComponentType(name);
                    Component c = node.gameObject.GetComponent(ct) ?? node.gameObject.AddComponent(ct);
                    if (ct.Assembly != typeof(Object).Assembly) Fill(c, ui, 0);
                }
            }
        }

        static Type ComponentType(string name)
        {
            return GameType(name) ?? typeof(Object).Assembly.GetType("UnityEngine." + name) ?? typeof(Object).Assembly.GetType("UnityEngine.UI." + name);
        }

        static GameObject PrefabObject(string name, Transform parent, bool ui)
        {
            var go = new GameObject(name, ui) { m_IsPrefab = true };
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        static void Fill(Component c, bool ui, int depth)
        {
            for (Type type = c.GetType(); type.Assembly != typeof(Object).Assembly; type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Object.IsSerialized(f) || f.GetValue(c) != null) continue;
                    Type ft = f.FieldType;
                    object v = null;
                    if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
                    else if (ft.IsAbstract || ft == typeof(string) || typeof(Delegate).IsAssignableFrom(ft) || ft.IsGenericType) continue;
                    else if (ft == typeof(GameObject)) v = PrefabObject(f.Name, c.transform, ui);
                    else if (typeof(Component).IsAssignableFrom(ft))
                    {
                        if (depth > 2) continue;
                        // An Animator field takes the node's own Animator, which gets its animation events.
                        Component child = ft == typeof(Animator) && c.GetComponent<Animator>() != null ? c.GetComponent<Animator>() : PrefabObject(f.Name, c.transform, ui).AddComponent(ft);
                        if (child.GetType().Assembly != typeof(Object).Assembly) Fill(child, ui, depth + 1);
                        v = child;
                    }
                    else if (typeof(Object).IsAssignableFrom(ft)) v = Object.New(ft);
                    else if (ft.IsSerializable) v = Object.New(ft);
                    if (v is Object o && !(o is Component) && !(o is GameObject)) o.name = f.Name;
                    f.SetValue(c, v);
                }
        }
    }
}
