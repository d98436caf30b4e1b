// Stand-in for the Unity player around the scripts, used by the example and the tests: it registers
// scenes and assets, loads scenes, runs frames, taps, presses keys, clicks buttons by name, quits,
// and resets everything between tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        static List<(FieldInfo field, object value, bool empty)> initial;

        // Puts every static field of the engine and of the given assemblies back as it first was,
        // drops all objects and points persistentDataPath at the folder.
        public static void Reset(string dataPath, params Assembly[] assemblies)
        {
            if (initial == null)
            {
                initial = new List<(FieldInfo, object, bool)>();
                foreach (var type in assemblies.Append(typeof(Host).Assembly).Distinct().SelectMany(a => a.GetTypes()))
                    if (type != typeof(Host) && !type.IsGenericTypeDefinition && !type.IsDefined(typeof(CompilerGeneratedAttribute)))
                        foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (!f.IsLiteral)
                            {
                                object v = f.GetValue(null);
                                initial.Add((f, v, v is ICollection c && c.Count == 0));
                            }
            }
            foreach (var (field, value, empty) in initial)
            {
                if (!field.IsInitOnly)
                    field.SetValue(null, value);
                if (empty && value is IList list)
                    list.Clear();
                else if (empty && value is IDictionary map)
                    map.Clear();
            }
            Application.persistentDataPath = dataPath;
            Directory.CreateDirectory(dataPath);
        }

        public static void Scene(string name, Action build) => Engine.scenes[name] = build;

        // Makes an asset: no messages, no raycast hits; registered for Resources.Load when a path is given.
        public static T Asset<T>(string resourcePath, Func<T> make) where T : Object
        {
            bool was = Engine.building;
            Engine.building = true;
            T asset;
            try
            {
                asset = make();
            }
            finally
            {
                Engine.building = was;
            }
            GameObject g = asset as GameObject ?? (asset as Component)?.gameObject;
            if (g is not null)
                g.transform.root.gameObject.asset = true;
            if (resourcePath != null)
                Resources.assets[resourcePath] = asset;
            return asset;
        }

        public static void Load(string scene) => Engine.LoadNow(scene);

        public static void Frame() => Engine.Frame();

        public static void Run(float seconds)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += Time.deltaTime)
                Engine.Frame();
        }

        public static void Tap(Vector3 screenPoint)
        {
            Input.mouseDown = true;
            Input.mousePosition = screenPoint;
            Engine.Frame();
        }

        public static void Key(KeyCode key)
        {
            Input.keyDown = key;
            Engine.Frame();
        }

        // Clicks the index-th active button of that name, in a frame of its own; false when there is none
        // or it is disabled.
        public static bool Click(string name, int index = 0)
        {
            var button = All<Button>().Where(b => b.name == name).ElementAtOrDefault(index);
            if (!button || !button.enabled)
                return false;
            button.onClick.Invoke();
            Engine.Frame();
            return true;
        }

        public static void Quit() => PlayerPrefs.Save();

        // The components of type T on active scene objects, parents before children.
        public static IEnumerable<T> All<T>() where T : Component
        {
            return Engine.Roots().SelectMany(g => g.GetComponentsInChildren<T>(false)).ToList();
        }

        // The names from the root down to the object, split by '/'.
        public static string PathOf(Component c) =>
            c.transform.parent is null ? c.name : PathOf(c.transform.parent) + "/" + c.name;
    }
}
