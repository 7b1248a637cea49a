// Stand-in for the Unity engine: the members that the scripts call, and the engine's own part that
// they rest on (Engine: a fresh scene, and a frame that sends the messages in Unity's order).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class SerializeField : Attribute { }

public class Object {
   public static implicit operator bool(Object o) => o is not null;
}

public class Component : Object {
   public GameObject gameObject { get; internal set; }
   public Transform transform => gameObject.transform;
   public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Behaviour : Component {
   private bool on = true;
   internal bool awake, started;

   public bool enabled {
      get => on;
      set {
         if (on == value)
            return;
         on = value;
         if (awake && gameObject.activeSelf)
            Send(value ? "OnEnable" : "OnDisable");
      }
   }

   internal void Send(string message) =>
      GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
}

public class MonoBehaviour : Behaviour {
   public Coroutine StartCoroutine(IEnumerator routine) {
      Coroutine coroutine = new Coroutine { routine = routine };
      Engine.routines.Add(coroutine);
      coroutine.Step();
      return coroutine;
   }
}

public class GameObject : Object {
   internal readonly List<Component> components = new();
   public int layer;
   public bool activeSelf { get; private set; } = true;
   public Transform transform { get; }

   public GameObject() {
      transform = AddComponent<Transform>();
      Engine.objects.Add(this);
   }

   public T AddComponent<T>() where T : Component, new() {
      T component = new T { gameObject = this };
      components.Add(component);
      if (activeSelf)
         Wake(component);
      return component;
   }

   public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

   public void SetActive(bool value) {
      if (activeSelf == value)
         return;
      activeSelf = value;
      foreach (Component component in components.ToArray()) {
         if (value)
            Wake(component);
         else if (component is Behaviour b && b.enabled)
            b.Send("OnDisable");
      }
   }

   // Awake once, on the first time the behaviour is on an active object; OnEnable each time.
   private static void Wake(Component component) {
      if (component is not Behaviour b)
         return;
      if (!b.awake) {
         b.awake = true;
         b.Send("Awake");
      }
      if (b.enabled)
         b.Send("OnEnable");
   }
}

// Parents carry their children's positions; their rotation and scale are left out.
public class Transform : Component {
   private Transform parent;
   public Vector3 localPosition;
   public Quaternion rotation = new Quaternion { w = 1 };

   public Vector3 position {
      get => parent ? parent.position + localPosition : localPosition;
      set => localPosition = parent ? value - parent.position : value;
   }

   // The rotation applied to (0, 0, 1), as q v q*: right in direction for one left unnormalised.
   public Vector3 forward {
      get {
         Quaternion q = rotation;
         return new Vector3(2 * (q.x * q.z + q.w * q.y), 2 * (q.y * q.z - q.w * q.x), q.w * q.w - q.x * q.x - q.y * q.y + q.z * q.z);
      }
   }
   public Transform root => parent ? parent.root : this;

   public void SetParent(Transform p) {
      Vector3 world = position;
      parent = p;
      position = world;
   }
}

public class Camera : Behaviour {
   // The first enabled camera stands for the one tagged MainCamera.
   public static Camera main => Engine.Live<Camera>().FirstOrDefault();
}

public class Renderer : Component {
   public Material[] materials = { new Material() };
   public Material material => materials[0];
}

public class Material {
   private readonly Dictionary<string, Color> colors = new();
   public Color GetColor(string name) => colors.GetValueOrDefault(name);
   public void SetColor(string name, Color value) => colors[name] = value;
}

public class AudioSource : Component {
   public bool isPlaying { get; private set; }
   public void Play() => isPlaying = true;
}

public class Collider : Component { }

public class BoxCollider : Collider {
   public Vector3 size = new Vector3(1, 1, 1);
}

public struct RaycastHit {
   public Collider collider;
   public Vector3 point;
}

public static class Physics {
   // The nearest hit on the line from start to end, against the boxes on active objects.
   public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) {
      hitInfo = new RaycastHit();
      float nearest = 2;
      foreach (BoxCollider box in Engine.Live<BoxCollider>()) {
         Vector3 centre = box.transform.position;
         float enter = 0, exit = 1;
         for (int i = 0; i < 3; i++) {
            float d = end[i] - start[i], low = centre[i] - box.size[i] / 2 - start[i], high = low + box.size[i];
            if (d == 0) {
               if (low > 0 || high < 0)
                  enter = 2;
               continue;
            }
            enter = Math.Max(enter, Math.Min(low / d, high / d));
            exit = Math.Min(exit, Math.Max(low / d, high / d));
         }
         if (enter <= exit && enter < nearest) {
            nearest = enter;
            hitInfo = new RaycastHit { collider = box, point = start + (end - start) * enter };
         }
      }
      return hitInfo.collider;
   }
}

public struct Color {
   public float r, g, b, a;

   public Color(float r, float g, float b, float a = 1) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

   public static Color black => new Color(0, 0, 0);
   public static Color clear => new Color(0, 0, 0, 0);
   public static Color green => new Color(0, 1, 0);
   public static Color red => new Color(1, 0, 0);
   public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);

   public static Color Lerp(Color x, Color y, float t) =>
      new Color(Mathf.Lerp(x.r, y.r, t), Mathf.Lerp(x.g, y.g, t), Mathf.Lerp(x.b, y.b, t), Mathf.Lerp(x.a, y.a, t));

   public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
}

public struct Vector2 {
   public float x, y;

   public Vector2(float x, float y) => (this.x, this.y) = (x, y);

   public static Vector2 zero => new Vector2(0, 0);
   public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
   public override string ToString() => $"({x:F2}, {y:F2})";
}

public struct Vector3 {
   public float x, y, z;

   public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

   public static Vector3 up => new Vector3(0, 1, 0);
   public float this[int i] => i == 0 ? x : i == 1 ? y : z;
   public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
   public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
   public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
   public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Quaternion {
   public float x, y, z, w;

   // Yaw, then pitch: with up kept upward there is no roll.
   public static Quaternion LookRotation(Vector3 forward, Vector3 up) {
      float yaw = MathF.Atan2(forward.x, forward.z) / 2;
      float pitch = MathF.Atan2(-forward.y, MathF.Sqrt(forward.x * forward.x + forward.z * forward.z)) / 2;
      float cy = MathF.Cos(yaw), sy = MathF.Sin(yaw), cp = MathF.Cos(pitch), sp = MathF.Sin(pitch);
      return new Quaternion { x = cy * sp, y = sy * cp, z = -sy * sp, w = cy * cp };
   }
}

public struct LayerMask {
   public int value;
   public static implicit operator LayerMask(int mask) => new LayerMask { value = mask };
   // The project's layer settings hold only the default layer.
   public static int NameToLayer(string name) => name == "Default" ? 0 : -1;
}

public static class Mathf {
   public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
   public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
}

public static class Time {
   public static float deltaTime, unscaledDeltaTime, time, timeScale = 1;
   public static int frameCount;
}

public static class Physics2D {
   public static Vector2 gravity = new Vector2(0, -9.81f);
}

public class WaitForSeconds {
   internal readonly float seconds;
   public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public sealed class Coroutine {
   internal IEnumerator routine;
   private float until;
   private int frame;
   internal bool done;

   internal void Step() {
      done = !routine.MoveNext();
      frame = Time.frameCount;
      until = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
   }

   // Resumes in a later frame than its last yield, once what it yielded is over.
   internal void Resume() {
      if (!done && frame < Time.frameCount && Time.time >= until && !(routine.Current is Coroutine c && !c.done))
         Step();
   }
}

// The engine's own part: the scene's objects and coroutines, and the frame step.
public static class Engine {
   internal static readonly List<GameObject> objects = new();
   internal static readonly List<Coroutine> routines = new();

   internal static List<T> Live<T>() {
      return objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<T>()
         .Where(c => c is not Behaviour b || b.enabled).ToList();
   }

   // A fresh scene: no objects or coroutines, the clock at zero, new controllers and no fade.
   public static void NewScene() {
      objects.Clear();
      routines.Clear();
      Time.time = 0;
      Time.timeScale = 1;
      Time.frameCount = 0;
      SteamVR_Controller.devices.Clear();
      SteamVR_Fade.Start(Color.clear, 0);
   }

   // One frame of so many real seconds: every Start due, Update, the coroutines, then LateUpdate.
   public static void Frame(float seconds) {
      Time.frameCount++;
      Time.unscaledDeltaTime = seconds;
      Time.deltaTime = seconds * Time.timeScale;
      Time.time += Time.deltaTime;
      foreach (MonoBehaviour b in Live<MonoBehaviour>().Where(b => !b.started)) {
         b.started = true;
         b.Send("Start");
      }
      foreach (MonoBehaviour b in Live<MonoBehaviour>())
         b.Send("Update");
      // Newest first, so that a routine resumes in the frame that the one it waits on ends.
      for (int i = routines.Count - 1; i >= 0; i--)
         routines[i].Resume();
      routines.RemoveAll(c => c.done);
      foreach (MonoBehaviour b in Live<MonoBehaviour>())
         b.Send("LateUpdate");
   }
}
