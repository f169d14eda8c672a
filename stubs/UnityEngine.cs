// A plain stand-in for the Unity engine, TextMeshPro (TMPro) and URP's camera stack.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
    public class Scene(string name)
    {
        public static Scene active;
        public readonly string name = name;
        public readonly HashSet<KeyCode> held = new();
        public CursorLockMode lockState;
        internal HashSet<KeyCode> was = new();
        internal readonly List<GameObject> objects = new();

        internal List<Component> Live() => objects.Where(o => o.transform.parent == null).SelectMany(o => o.Components(false)).ToList();

        /// <summary>
        /// Components created during this frame get Awake and Start only on the next one, whereas
        /// Unity calls Awake as soon as an active object is created.
        /// </summary>
        public void Frame()
        {
            active = this;
            List<Component> live = Live();
            foreach (Component c in live.Where(c => !c.awoken)) {
                c.awoken = true;
                c.Call("Awake");
            }
            foreach (MonoBehaviour b in live.OfType<MonoBehaviour>().Where(b => b.Running && !b.started)) {
                b.started = true;
                if (b.Call("Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
            foreach (MonoBehaviour b in live.OfType<MonoBehaviour>().Where(b => b.started && b.Running)) {
                b.Call("Update");
                b.StepCoroutines();
            }
            was = new HashSet<KeyCode>(held);
        }
    }
}

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static void print(object message) => Debug.Log(message);

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>().FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T[] FindObjectsByType<T>() where T : Object => Scene.active.Live().OfType<T>().ToArray();

        /// <summary>
        /// Destruction is immediate and accepts only GameObjects, unlike Unity, which defers it to
        /// the end of the frame and can remove a single component.
        /// </summary>
        public static void Destroy(Object obj)
        {
            var go = (GameObject)obj;
            if (go.destroyed) return;
            foreach (Component c in go.Components(true)) c.Call("OnDestroy");
            go.destroyed = true;
            go.scene?.objects.Remove(go);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            Clone(original as GameObject ?? ((Component)(Object)original).gameObject, null, map);
            foreach (Component c in map.Keys.OfType<Component>()) {
                // Only public, non-readonly fields are copied, with references remapped into the
                // copy; Unity also copies private serialized fields.
                foreach (FieldInfo f in c.GetType().GetFields().Where(f => !f.IsInitOnly)) {
                    object v = f.GetValue(c);
                    f.SetValue(map[c], v is Object o && map.TryGetValue(o, out Object copy) ? copy : v);
                }
            }
            return (T)map[original];
        }

        private static void Clone(GameObject g, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(g.name) { active = g.active };
            copy.transform.parent = parent;
            map[g] = copy;
            map[g.transform] = copy.transform;
            foreach (Component c in g.comps.Skip(1)) map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType()));
            foreach (Transform child in g.transform.children) Clone(child.gameObject, copy.transform, map);
        }
    }

    public class GameObject : Object
    {
        public readonly Transform transform;
        public string tag;
        internal bool active = true, destroyed;
        internal readonly List<Component> comps = new();
        public Scene scene { get; } = Scene.active;

        public GameObject(string name)
        {
            this.name = name;
            scene?.objects.Add(this);
            transform = Attach(new Transform());
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent?.gameObject.activeInHierarchy ?? true);
        public void SetActive(bool value) => active = value;

        internal T Attach<T>(T c) where T : Component
        {
            c.go = this;
            comps.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component, new() => Attach(new T());
        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

        internal IEnumerable<Component> Components(bool all) => all || active
            ? comps.Concat(transform.children.SelectMany(t => t.gameObject.Components(all)))
            : Enumerable.Empty<Component>();
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();

        internal object Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class Behaviour : Component { public bool enabled = true; }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        private readonly List<(IEnumerator routine, float until)> routines = new();

        internal bool Running => enabled && go.activeInHierarchy;

        public void StartCoroutine(IEnumerator routine)
        {
            // Only WaitForSeconds is understood; Unity's other yield instructions, such as
            // WaitUntil, resume here with no delay.
            if (routine.MoveNext()) routines.Add((routine, Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
        }

        internal void StepCoroutines()
        {
            foreach (var r in routines.ToList().Where(r => Time.time >= r.until)) {
                routines.Remove(r);
                StartCoroutine(r.routine);
            }
        }
    }

    public record WaitForSeconds(float seconds);

    public class Transform : Component
    {
        public Vector3 localPosition, localEulerAngles;
        internal readonly List<Transform> children = new();

        public Transform parent
        {
            get;
            set {
                field?.children.Remove(this);
                field = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position
        {
            // World position is the sum of local positions up the chain; unlike in Unity, parent
            // rotation and scale play no part.
            get => (parent?.position ?? default) + localPosition;
            set => localPosition = value - (parent?.position ?? default);
        }

        public Vector3 eulerAngles => (parent?.eulerAngles ?? default) + localEulerAngles;
        public Transform GetChild(int index) => children[index];

        public Vector3 forward => TransformDirection(new Vector3(0, 0, 1));

        public Vector3 TransformDirection(Vector3 d)
        {
            // Only yaw is applied, so a 90 degree yaw turns (0, 0, 1) into (1, 0, 0); Unity also
            // applies pitch and roll.
            double yaw = eulerAngles.y * Math.PI / 180;
            return new Vector3((float)(d.x * Math.Cos(yaw) + d.z * Math.Sin(yaw)), d.y, (float)(d.z * Math.Cos(yaw) - d.x * Math.Sin(yaw)));
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public void Normalize() => this = this * (1 / magnitude);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float k) => new(a.x * k, a.y * k, a.z * k);
        public static Vector3 operator *(float k, Vector3 a) => a * k;
        /// <summary>
        /// Prints up to two decimals without trailing zeros, giving (0, 101, 0), where Unity prints
        /// a fixed two decimals.
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"({x:0.##}, {y:0.##}, {z:0.##})");
    }

    public static class Time
    {
        public static float deltaTime { get; private set; } = 1 / 60f;
        public static float unscaledDeltaTime => deltaTime;
        public static float time { get; private set; }

        public static void Advance(float seconds) => time += deltaTime = seconds;
    }

    public enum KeyCode { W, A, S, D, Space, F, C, Mouse0 }

    public static class Input
    {
        private static bool Held(KeyCode key) => Scene.active.held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Held(key) && !Scene.active.was.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !Held(key) && Scene.active.was.Contains(key);
        public static bool GetMouseButton(int button) => Held(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static float GetAxisRaw(string axis) => axis == "Horizontal" ? Axis(KeyCode.D, KeyCode.A) : Axis(KeyCode.W, KeyCode.S);
        private static float Axis(KeyCode plus, KeyCode minus) => (Held(plus) ? 1 : 0) - (Held(minus) ? 1 : 0);
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get => Scene.active.lockState; set => Scene.active.lockState = value; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine($"[{Scene.active?.name}] {message}");
        public static void LogWarning(object message) => Log("Warning: " + message);
        public static void LogError(object message) => Log("Error: " + message);
        public static void DrawRay(Vector3 start, Vector3 dir) { }
    }

    public static class GUI { public static int depth; }

    public class Camera : Behaviour
    {
        public static Camera main => FindObjectsByType<Camera>().FirstOrDefault(c => c.gameObject.tag == "MainCamera");
    }

    public struct RaycastHit { public Transform transform; public float distance; }

    public static class Physics
    {
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction)
        {
            direction.Normalize();
            // Only CharacterControllers are hit, each treated as a sphere of radius height / 2
            // with distance measured to its centre; Unity hits any collider at its surface.
            return Object.FindObjectsByType<CharacterController>().Where(cc => {
                Vector3 to = cc.transform.position - origin;
                float along = to.x * direction.x + to.y * direction.y + to.z * direction.z, r = cc.height / 2;
                return to.magnitude >= r && along > 0 && to.magnitude * to.magnitude - along * along <= r * r;
            }).Select(cc => new RaycastHit { transform = cc.transform, distance = (cc.transform.position - origin).magnitude }).ToArray();
        }
    }

    public class BoxCollider : Component { public Vector3 center, size; }

    public class CharacterController : Component
    {
        public float height = 2;
        public bool isGrounded { get; private set; }

        public void Move(Vector3 motion)
        {
            Vector3 to = transform.position + motion;
            float feet = transform.position.y - height / 2;
            isGrounded = false;
            foreach (BoxCollider box in Object.FindObjectsByType<BoxCollider>()) {
                Vector3 c = box.transform.position + box.center, half = box.size * 0.5f;
                // Only a BoxCollider's top face stops the controller, and only if the feet start
                // at or above it; Unity's controller collides on every side.
                if (Math.Abs(to.x - c.x) <= half.x && Math.Abs(to.z - c.z) <= half.z && feet >= c.y + half.y - 0.001f && to.y - height / 2 <= c.y + half.y) {
                    to.y = c.y + half.y + height / 2;
                    isGrounded = true;
                }
            }
            transform.position = to;
        }
    }

    public class RuntimeAnimatorController : Object { }

    public class Animator : Behaviour { public RuntimeAnimatorController runtimeAnimatorController; }

    public class AudioSource : Behaviour
    {
        public bool mute;
        public void Play() => Debug.Log(name + " plays");
    }

    public class SkinnedMeshRenderer : Component { public Rendering.ShadowCastingMode shadowCastingMode; }

    public class Canvas : Behaviour { }
    public class ScriptableObject : Object { }
    public class Texture2D : Object { }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { On, ShadowsOnly }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : Behaviour { public List<Camera> cameraStack = new(); }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera) =>
            camera.GetComponent<UniversalAdditionalCameraData>() ?? camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
    }
}

namespace UnityEngine.Serialization { }

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour { public string text = ""; }

    public class TMP_InputField : TMP_Text { }
}
