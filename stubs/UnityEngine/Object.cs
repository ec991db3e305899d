// Stand-in for the Unity engine: objects, game objects, components, transforms and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        internal virtual bool isDestroyed => destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.isDestroyed, bNull = b is null || b.isDestroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original) => original.copy(original.name + "(Clone)");

        // Takes effect at the end of the frame.
        public static void Destroy(GameObject obj) => PlayerLoop.destroyQueue.Add(obj);

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            attach(transform);
            foreach (Type type in components.Where(t => t != typeof(RectTransform)))
            {
                AddComponent(type);
            }
            scene.Add(this);
        }

        public Transform transform { get; }

        public GameObject gameObject => this;

        public bool activeSelf => active;

        public bool activeInHierarchy => active && !isDestroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes in this stub; Unity also sends OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value) => active = value;

        /// <summary>
        /// Unity calls Awake inside AddComponent, but in this stub it waits for the next
        /// PlayerLoop.Step.
        /// </summary>
        public Component AddComponent(Type type) => attach((Component)Activator.CreateInstance(type));

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            foreach (Transform child in transform)
            {
                if (found == null && child.gameObject.activeInHierarchy)
                {
                    found = child.gameObject.GetComponentInChildren<T>();
                }
            }
            return found;
        }

        Component attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        // Copies the whole hierarchy; each component copies itself (a Button gets a fresh click event).
        internal GameObject copy(string copyName)
        {
            var go = new GameObject(copyName, transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes) { active = active };
            go.transform.position = transform.position;
            foreach (Component component in components.Skip(1))
            {
                go.attach(component.copy());
            }
            foreach (Transform child in transform)
            {
                child.gameObject.copy(child.name).transform.SetParent(go.transform, false);
            }
            return go;
        }

        internal void destroy()
        {
            foreach (Transform child in transform)
            {
                child.gameObject.destroy();
            }
            transform.SetParent(null, false);
            destroyed = true;
            scene.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        internal override bool isDestroyed => gameObject.isDestroyed;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        /// <summary>
        /// This base copy is shallow: unlike Unity's Instantiate, fields pointing into the copied
        /// hierarchy keep pointing at the original's objects.
        /// </summary>
        internal virtual Component copy() => (Component)MemberwiseClone();
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 position { get; set; }

        /// <summary>
        /// worldPositionStays is ignored, and position is a plain value that moving a parent leaves
        /// unchanged, unlike Unity's world-space position.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// This stub matches direct children by exact name only, while Unity's Find also takes a
        /// path such as "a/b".
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);

        // Visits a copy of the children, so destroying or re-parenting them meanwhile is safe.
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        // Runs the routine up to its first yield at once, as Unity does.
        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.start(new Coroutine { owner = this, routine = routine });

        /// <summary>
        /// This stub times the call by real time, while Unity's Invoke follows scaled game time.
        /// </summary>
        public void Invoke(string methodName, float time) => PlayerLoop.invokes.Add((this, methodName, Time.realtimeSinceStartup + time));
    }
}
