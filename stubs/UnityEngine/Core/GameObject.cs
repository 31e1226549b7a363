// Stands in for UnityEngine.GameObject, Component, Behaviour and MonoBehaviour (lifecycle by reflection), and Unity.VisualScripting's GetOrAddComponent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get; internal set; }
        public GameObject gameObject => this;

        public GameObject(string name = "New Game Object", params Type[] components) : this(name, components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform), true)
        {
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal GameObject(string name, Type transformType, bool _)
        {
            this.name = name;
            transform = (Transform)AddRaw(transformType);
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            bool now = activeInHierarchy;
            if (!was && now) Engine.Activate(this);
            else if (was && !now) Engine.Deactivate(this);
        }

        internal Component AddRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Cloner.FillSerialized(c);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Engine.behaviours.Add(mb);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in req.types)
                    if (t != null && !t.IsAbstract && GetComponentIn(t) == null) AddComponent(t);
            var c = AddRaw(componentType);
            if (activeInHierarchy) Engine.Wake(c);
            return c;
        }

        Component GetComponentIn(Type t) => components.FirstOrDefault(t.IsInstanceOfType);

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components)
                if (c is T t) found.Add(t);
            foreach (var child in go.transform.children) Collect(child.gameObject, includeInactive, found);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    var c = t.gameObject.GetComponent<T>();
                    if (c != null) return c;
                }
            return default;
        }

        /// <summary>
        /// This stub has only the form without a value; Unity also has SendMessage overloads that
        /// pass one argument to the receiving method.
        /// </summary>
        public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (var mb in components.OfType<MonoBehaviour>().ToArray())
            {
                var m = Magic.Find(mb.GetType(), methodName);
                if (m == null) continue;
                received = true;
                mb.Call(m);
            }
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        internal bool awoken, live;
        internal virtual bool EngineEnabledFlag => true;
        internal virtual void EngineAwake() { }
        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
        internal virtual void EngineDestroy() { }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        internal override bool EngineEnabledFlag => enabledFlag;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (gameObject == null || !gameObject.activeInHierarchy) return;
                if (value) Engine.Wake(this);
                else Engine.Sleep(this, false);
            }
        }

        public bool isActiveAndEnabled => live;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        Magic magic => Magic.For(GetType());

        internal object Call(MethodInfo m)
        {
            if (m == null) return null;
            try { return m.Invoke(this, Magic.Args(m)); }
            catch (TargetInvocationException e) { Engine.LogException(e.InnerException); return null; }
        }

        internal override void EngineAwake() => Call(magic.awake);
        internal override void EngineEnable() => Call(magic.onEnable);
        internal override void EngineDisable() => Call(magic.onDisable);
        internal override void EngineDestroy() => Call(magic.onDestroy);
        internal void EngineUpdate() => Call(magic.update);
        internal void EngineStart()
        {
            if (Call(magic.start) is IEnumerator routine) StartCoroutine(routine);
        }

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    sealed class Magic
    {
        static readonly Dictionary<Type, Magic> cache = new Dictionary<Type, Magic>();
        static readonly Dictionary<MethodInfo, object[]> args = new Dictionary<MethodInfo, object[]>();
        internal static object[] Args(MethodInfo m) => args.TryGetValue(m, out var a) ? a : args[m] = m.GetParameters().Select(p => p.DefaultValue).ToArray();
        internal MethodInfo awake, onEnable, start, update, onDisable, onDestroy;

        internal static Magic For(Type t)
        {
            if (cache.TryGetValue(t, out var m)) return m;
            return cache[t] = new Magic
            {
                awake = Find(t, "Awake"), onEnable = Find(t, "OnEnable"), start = Find(t, "Start"),
                update = Find(t, "Update"), onDisable = Find(t, "OnDisable"), onDestroy = Find(t, "OnDestroy")
            };
        }

        internal static MethodInfo Find(Type type, string name)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().All(p => p.IsOptional));
                if (m != null) return m;
            }
            return null;
        }
    }
}

namespace Unity.VisualScripting
{
    using UnityEngine;

    public static class GameObjectExtensions
    {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component => gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
    }
}
