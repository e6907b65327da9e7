// Stand-in for the Unity engine (no engine on this machine): the scene's objects, their components
// and the frame that runs the scripts headless. Only what the game and the player call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool removed;

        static bool Alive(Object o) => (object)o != null && !o.removed;

        // As in Unity, a removed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!Alive(a) && !Alive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static Object Instantiate(Object original)
        {
            // Only a GameObject can be copied here, and passing a component throws
            // InvalidCastException, whereas Unity copies that component's GameObject and returns
            // the copied component.
            GameObject copy = ((GameObject)original).Copy(null);
            copy.name += "(Clone)";
            foreach (Component c in copy.GetComponentsInChildren<Component>())
            {
                c.Send("Awake");
            }
            return copy;
        }

        // Takes effect at the end of the frame, or after t seconds of game time.
        public static void Destroy(Object o) => Engine.doomed.Add(o);
        public static void Destroy(Object o, float t) => Engine.timed[o] = t;
        /// <summary>
        /// Passing a component throws InvalidCastException here, unlike Unity, which removes just
        /// that component at once.
        /// </summary>
        public static void DestroyImmediate(Object o) => ((GameObject)o).Remove();
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        internal bool active = true;
        internal List<Component> components = new List<Component>();
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.scene.Add(this);
        }

        internal bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());
        public Component AddComponent(string type) => Add((Component)Activator.CreateInstance(Type.GetType("UnityEngine." + type)));

        Component Add(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            // Awake runs at once even when the object is inactive, unlike Unity, which waits until
            // the object becomes active.
            c.Send("Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>()
        {
            return activeInHierarchy ? Tree().SelectMany(g => g.components.OfType<T>()).ToArray() : new T[0];
        }

        // This object and its active descendants, depth first.
        internal IEnumerable<GameObject> Tree()
        {
            return new[] { this }.Concat(transform.children.Where(c => c.gameObject.active).SelectMany(c => c.gameObject.Tree()));
        }

        public void SendMessage(string method)
        {
            // If no component has the method, nothing happens and nothing is reported, unlike
            // Unity, whose SendMessage logs an error when there is no receiver.
            foreach (Component c in components.ToArray())
            {
                c.Send(method);
            }
        }

        /// <summary>
        /// The name must match exactly, so a path such as Parent/Child finds nothing here, unlike
        /// Unity, where a slash in the name walks the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Engine.scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        /// <summary>
        /// Any tag that no object carries gives an empty array, unlike Unity, which throws for a
        /// tag that is not defined in its tag list.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.scene.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

        internal GameObject Copy(Transform parent)
        {
            GameObject g = new GameObject(name) { tag = tag, active = active };
            g.transform.parent = parent;
            g.transform.localPosition = transform.localPosition;
            g.transform.localEulerAngles = transform.localEulerAngles;
            g.transform.localScale = transform.localScale;
            g.components.AddRange(components.Skip(1).Select(c => c.Clone(g)));
            foreach (Transform child in transform.children)
            {
                child.gameObject.Copy(g.transform);
            }
            return g;
        }

        internal void Remove()
        {
            transform.parent?.children.Remove(transform);
            Remove(this);
        }

        static void Remove(GameObject g)
        {
            Engine.scene.Remove(g);
            g.removed = true;
            foreach (Component c in g.components)
            {
                c.removed = true;
                c.Send("OnDestroy");
            }
            foreach (Transform child in g.transform.children)
            {
                Remove(child.gameObject);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        internal bool started;

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        internal Component Clone(GameObject g)
        {
            // MemberwiseClone copies every field, private and non-serialized ones too, and the
            // copy shares any object a field refers to, whereas Unity's Instantiate copies only
            // serialized fields.
            Component c = (Component)MemberwiseClone();
            c.gameObject = g;
            c.started = false;
            return c;
        }

        // Calls the script's method of that name, private ones too, as the engine does. An error is
        // written to the console and the frame goes on.
        internal void Send(string method)
        {
            try
            {
                GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }
    }

    public class MonoBehaviour : Component { }

    // Parents' rotation and scale are not applied to their children.
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        Vector3 euler;
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localEulerAngles
        {
            get => euler;
            set => euler = new Vector3((value.x % 360 + 360) % 360, (value.y % 360 + 360) % 360, (value.z % 360 + 360) % 360);
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 keep = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = keep;
            }
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;

        float Yaw => euler.y * MathF.PI / 180;
        float Pitch => euler.x * MathF.PI / 180;
        public Vector3 forward => new Vector3(MathF.Sin(Yaw) * MathF.Cos(Pitch), -MathF.Sin(Pitch), MathF.Cos(Yaw) * MathF.Cos(Pitch));
        internal Vector3 right => new Vector3(MathF.Cos(Yaw), 0, -MathF.Sin(Yaw));
        internal Vector3 up => new Vector3(MathF.Sin(Yaw) * MathF.Sin(Pitch), MathF.Cos(Pitch), MathF.Cos(Yaw) * MathF.Sin(Pitch));

        public void LookAt(Vector3 point)
        {
            Vector3 d = point - position;
            localEulerAngles = new Vector3(-MathF.Atan2(d.y, MathF.Sqrt(d.x * d.x + d.z * d.z)), MathF.Atan2(d.x, d.z), 0) * (180 / MathF.PI);
        }

        public void RotateAroundLocal(Vector3 axis, float angle) => localEulerAngles += axis * (angle * 180 / MathF.PI);
    }

    // The frame, as the engine's player loop runs it.
    internal static class Engine
    {
        internal static List<GameObject> scene = new List<GameObject>();
        internal static List<Object> doomed = new List<Object>();
        internal static Dictionary<Object, float> timed = new Dictionary<Object, float>();
        internal static List<string> labels = new List<string>();
        internal static List<string> clips = new List<string>();

        internal static void Frame()
        {
            // A 32nd of a second is exact in binary, so the game's half-second timers run out on time.
            Time.deltaTime = Time.timeScale / 32;
            for (int i = 0; i < scene.Count; i++)
            {
                foreach (MonoBehaviour b in scene[i].components.OfType<MonoBehaviour>().ToArray())
                {
                    if (!b.started && scene[i].activeInHierarchy)
                    {
                        b.started = true;
                        b.Send("Start");
                    }
                }
            }
            Each("Update");
            labels.Clear();
            Each("OnGUI");
            foreach (Object o in timed.Keys.ToArray())
            {
                if ((timed[o] -= Time.deltaTime) <= 0)
                {
                    timed.Remove(o);
                    doomed.Add(o);
                }
            }
            // Only GameObjects are removed, so calling Destroy on a component does nothing here,
            // unlike Unity, which removes that component.
            foreach (GameObject g in doomed.OfType<GameObject>().ToArray())
            {
                if (!g.removed)
                {
                    g.Remove();
                }
            }
            doomed.Clear();
            Input.down.Clear();
            Input.mouseX = Input.mouseY = 0;
        }

        static void Each(string method)
        {
            foreach (GameObject g in scene.ToArray().Where(g => g.activeInHierarchy))
            {
                foreach (Component c in g.components.Where(c => c.started).ToArray())
                {
                    GUI.matrix = Matrix4x4.identity;
                    c.Send(method);
                }
            }
        }

        // Destroys the scene (OnDestroy runs) and puts the engine back as it starts.
        internal static void Reset()
        {
            foreach (GameObject g in scene.Where(g => g.transform.parent == null).ToArray())
            {
                g.Remove();
            }
            scene.Clear();
            doomed.Clear();
            timed.Clear();
            labels.Clear();
            clips.Clear();
            Resources.assets.Clear();
            Time.timeScale = 1;
            Screen.SetResolution(800, 600, false);
            AudioListener.pause = false;
            Application.quit = false;
        }
    }
}
