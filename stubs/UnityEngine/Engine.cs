// Stand-in for the Unity engine's player loop, coroutines and scene loading. Engine is not a
// Unity class: it is what the host (example/, tests) calls to load a scene, set serialized fields,
// make prefab assets, press controls and run frames of a fixed 1/60 s step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float Step = 1f / 60f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, float time)> destroys = new List<(Object, float)>();
        internal static readonly HashSet<string> pressed = new HashSet<string>();
        internal static bool loading;
        internal static int frameCount;

        /// <summary>Unloads the scene and starts a new run: what is built from here wakes at EndLoad.</summary>
        public static void BeginLoad()
        {
            foreach (var go in objects.Where(go => go.transform.parent == null).ToArray()) go.DestroyNow();
            coroutines.Clear();
            destroys.Clear();
            pressed.Clear();
            LeanTween.Clear();
            InputSystem.InputAction.enabledActions.Clear();
            PlayerPrefs.Reload();
            frameCount = 0;
            Time.time = 0f;
            loading = true;
        }

        /// <summary>Ends loading: the scene's components wake (Awake, OnEnable), as after a scene load.</summary>
        public static void EndLoad()
        {
            loading = false;
            foreach (var go in objects.ToArray())
                foreach (var c in go.components.ToArray()) c.Refresh();
        }

        /// <summary>Sets serialized fields by name, as Unity's loader does: Set(target, "field", value, ...).</summary>
        public static T Set<T>(T target, params object[] namesAndValues)
        {
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                var name = (string)namesAndValues[i];
                FieldInfo field = null;
                for (var type = target.GetType(); field == null && type != null; type = type.BaseType)
                    field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field == null) throw new ArgumentException($"{target.GetType().Name} has no field {name}");
                field.SetValue(target, namesAndValues[i + 1]);
            }
            return target;
        }

        /// <summary>A prefab asset: not part of the scene, so it never wakes, updates or is found.</summary>
        public static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            objects.Remove(prefab);
            prefab.inScene = false;
            return prefab;
        }

        /// <summary>A control goes down for the next frame: a key (space, enter, a...), click, south or start.</summary>
        public static void Press(string control) => pressed.Add(control switch
        {
            "click" => "<Mouse>/leftButton",
            "south" => "<Gamepad>/buttonSouth",
            "start" => "<Gamepad>/start",
            _ => "<Keyboard>/" + control,
        });

        public static void Frame()
        {
            frameCount++;
            Time.time = frameCount * Step;
            Time.deltaTime = Step;
            foreach (var action in InputSystem.InputAction.enabledActions.ToArray()) action.Fire();

            var behaviours = objects.ToArray().SelectMany(go => go.components).OfType<Behaviour>().ToArray();
            foreach (var b in behaviours)
                if (b.live && !b.started)
                {
                    b.started = true;
                    b.Call("Start");
                }
            foreach (var b in behaviours)
                if (b.live) b.Call("Update");

            foreach (var c in coroutines.ToArray())
                if (coroutines.Contains(c) && c.ready()) c.Step();

            LeanTween.Update(Step);

            foreach (var d in destroys.ToArray())
                if (d.time <= Time.time + Tolerance)
                {
                    destroys.Remove(d);
                    if (d.obj is GameObject go) go.DestroyNow();
                    else if (d.obj is Component component) component.DestroyNow();
                    StopOrphanedCoroutines();
                }
            pressed.Clear();
        }

        /// <summary>Times are reached within this, so a wait of whole frames is not lost to float rounding.</summary>
        internal const float Tolerance = 1e-4f;

        /// <summary>A deactivated or destroyed object's coroutines stop.</summary>
        internal static void StopOrphanedCoroutines() => coroutines.RemoveAll(c => !c.owner || !c.owner.gameObject.activeInHierarchy);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = Engine.Step;
    }

    /// <summary>A running coroutine: a stack of iterators, as a yielded IEnumerator runs nested to its end.</summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Func<bool> ready;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Step()
        {
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        float until = Time.time + wait.seconds;
                        ready = () => Time.time + Engine.Tolerance >= until;
                        return;
                    case WaitUntil wait:
                        ready = wait.predicate;
                        return;
                    default:
                        int frame = Engine.frameCount;
                        ready = () => Engine.frameCount > frame;
                        return;
                }
            }
            Engine.coroutines.Remove(this);
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
    }
}
