// Stand-in for the Unity engine (no renderer, no editor): objects, components and their messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        /// <summary>
        /// Destroys at once, sending OnDisable and OnDestroy during the call. Unity waits until the
        /// end of the current frame, so there the object still compares non-null for the rest of
        /// that frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        /// <summary>
        /// Has no effect here, as this stub has no scene loading; in Unity it keeps the object
        /// alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object =>
            GameObject.All.Where(g => includeInactive || g.activeInHierarchy)
                .SelectMany(g => g.Components.OfType<T>())
                .Where(c => includeInactive || !(c is Behaviour b) || b.enabled).ToArray();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            All.Add(this);
            AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(type);
        }

        public Transform transform => (Transform)Components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == _activeSelf) return;
            var wasActive = activeInHierarchy;
            var changed = Tree().Where(g => g.activeInHierarchy).ToList();
            _activeSelf = value;
            if (wasActive == activeInHierarchy) return;
            if (value) changed = Tree().Where(g => g.activeInHierarchy).ToList();
            foreach (var go in changed)
                foreach (var b in go.Components.OfType<MonoBehaviour>().ToList())
                    b.ActiveChanged(value);
        }

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (var child in transform.Children.ToList())
                foreach (var go in child.gameObject.Tree())
                    yield return go;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            // The name is copied once. In Unity a component's name is always its GameObject's
            // name, so renaming the object later changes it there but not here.
            component.name = name;
            Components.Add(component);
            if (component is MonoBehaviour b && activeInHierarchy)
                b.ActiveChanged(true);
            return component;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour b) b.Teardown();
            c.destroyed = true;
            Components.Remove(c);
        }

        internal void DestroyTree()
        {
            foreach (var go in Tree().ToList())
            {
                // Only MonoBehaviours are removed and marked destroyed, so the Transform and other
                // components of a destroyed object still compare non-null here; in Unity every
                // component of a destroyed GameObject becomes null.
                foreach (var c in go.Components.OfType<MonoBehaviour>().ToList()) go.RemoveComponent(c);
                go.destroyed = true;
                All.Remove(go);
            }
            transform.SetParent(null);
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.Components.OfType<T>()).FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localScale = Vector3.one;
        public int childCount => Children.Count;
        public IEnumerator GetEnumerator() => Children.ToList().GetEnumerator();

        /// <summary>
        /// Keeps localScale as it is and sends no OnEnable or OnDisable even when the move changes
        /// activeInHierarchy. Unity's SetParent keeps the world scale by default and sends those
        /// messages.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (value == _enabled) return;
                _enabled = value;
                if (gameObject.activeInHierarchy && this is MonoBehaviour b && b.Awoken)
                    b.Send(value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken, Started;

        internal void ActiveChanged(bool active)
        {
            if (active && !Awoken)
            {
                Awoken = true;
                Send("Awake");
            }
            if (!enabled || destroyed) return;
            if (active) Send("OnEnable");
            else
            {
                Send("OnDisable");
                StopAllCoroutines();
            }
        }

        internal void Teardown()
        {
            if (isActiveAndEnabled && Awoken) Send("OnDisable");
            StopAllCoroutines();
            CancelInvoke();
            if (Awoken) Send("OnDestroy");
        }

        internal object Send(string message, params object[] args)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null,
                    args.Select(a => a.GetType()).ToArray(), null);
                if (method == null) continue;
                try
                {
                    var result = method.Invoke(this, args);
                    if (result is IEnumerator routine) StartCoroutine(routine);
                    return result;
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
                return null;
            }
            return null;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return PlayerLoop.Start(new Coroutine(this, routine));
        }

        public void StopCoroutine(Coroutine routine) => PlayerLoop.Stop(c => c == routine);
        public void StopCoroutine(IEnumerator routine) => PlayerLoop.Stop(c => c.Routine == routine);
        public void StopAllCoroutines() => PlayerLoop.Stop(c => c.Owner == this);

        public void Invoke(string methodName, float time) => PlayerLoop.AddInvoke(this, methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => PlayerLoop.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => PlayerLoop.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => PlayerLoop.CancelInvoke(this, methodName);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Creates the instance without Awake or OnEnable, both of which Unity's CreateInstance
        /// sends.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;
        public string text { get; }
    }

    public static class Resources
    {
        /// <summary>Reads a text file from the Resources folder beside the program; the path has no extension.</summary>
        public static T Load<T>(string path) where T : Object
        {
            var folder = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", System.IO.Path.GetDirectoryName(path) ?? "");
            var file = System.IO.Directory.Exists(folder)
                ? System.IO.Directory.GetFiles(folder, System.IO.Path.GetFileName(path) + ".*").FirstOrDefault()
                : null;
            // Only text files are found, each as a TextAsset; for any other T the cast gives null,
            // whereas Unity would load the asset of that type.
            return file == null ? null : new TextAsset(System.IO.File.ReadAllText(file)) { name = path } as T;
        }
    }
}
