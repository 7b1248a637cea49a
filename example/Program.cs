// The start: does Unity's part. It builds in code the scene that Unity would load, then runs frames
// with controller input set on the stand-in devices and prints what the scripts computed.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;

// The scene: a camera rig with the camera and two controllers, the pointer on the right controller,
// its markers, a floor it may land on, a wall it may not, and a highlighted object.
public class Scene {
   /// <summary>
   /// One frame lasts 1/64 s, which is exact in binary, so Run adds it up without drift: Run(0.25f)
   /// runs 16 frames and Run(1) runs 64.
   /// </summary>
   internal const float FrameTime = 1f / 64;
   /// <summary>
   /// layerMaskGood is set to 1 &lt;&lt; 8 = 256, so only this layer counts as good; the wall stays
   /// on layer 0, outside the mask.
   /// </summary>
   internal const int FloorLayer = 8;
   /// <summary>
   /// Directions for Aim; the floor's top is at y 0 and the wall's near face at x 2.0, and the
   /// asserts treat these two aims as a floor hit and a wall hit.
   /// </summary>
   internal static readonly Vector3 AtFloor = new Vector3(0.3f, -0.6f, 1), AtWall = new Vector3(1, -0.1f, 0);
   internal GameObject rig, cam, left, right, goodMarker, badMarker, highlight;
   internal SteamVR_Controller.Device leftDevice, rightDevice;
   internal ViveController vive;
   internal TeleportPointer pointer;
   internal TrajectoryPredictor predictor;
   internal AudioSource audio;

   /// <summary>
   /// NewScene must come first: it empties the list that each new GameObject joins and clears the
   /// device table, so Input(1) and Input(2) create the devices that the controllers' indexes
   /// Device1 = 1 and Device2 = 2 later look up.
   /// </summary>
   public Scene() {
      Engine.NewScene();
      leftDevice = SteamVR_Controller.Input(1);
      rightDevice = SteamVR_Controller.Input(2);
      rig = Make();
      // As a child of the rig, the camera moves with it; its world position is the rig's plus
      // (0.1, 1.7, -0.2).
      cam = Make(rig, new Vector3(0.1f, 1.7f, -0.2f));
      cam.AddComponent<Camera>();
      left = Controller(SteamVR_TrackedObject.EIndex.Device1, -0.2f);
      right = Controller(SteamVR_TrackedObject.EIndex.Device2, 0.2f);
      GameObject player = Make();
      // Left and Right are set while player is still inactive, so they are in place before
      // ViveController's Awake.
      vive = player.AddComponent<ViveController>();
      vive.Left = left.transform;
      vive.Right = right.transform;

      goodMarker = Make();
      goodMarker.AddComponent<Renderer>().material.SetColor("_TintColor", new Color(0, 1, 0, 0.2f));
      goodMarker.AddComponent<PulseAlpha>();
      badMarker = Make();
      // Engine.Frame sends Update to an object's components in the order they were added, so these
      // button events are raised before TeleportPointer's Update in each frame.
      right.AddComponent<SteamVR_ControllerEvents>();
      predictor = right.AddComponent<TrajectoryPredictor>();
      audio = right.AddComponent<AudioSource>();
      pointer = right.AddComponent<TeleportPointer>();
      // Set writes these fields while right is still inactive, so they hold their values when
      // Awake runs at SetActive(true) below.
      Set(pointer, "teleportTargetGood", goodMarker);
      Set(pointer, "teleportTargetBad", badMarker);
      Set(pointer, "audioSource", audio);
      Set(pointer, "layerMaskGood", (LayerMask)(1 << FloorLayer));
      Set(pointer, "force", 8f);
      // Floor: 10 by 10, spanning -5 to 5 in x and z, with its top at y 0.
      GameObject floor = Box(new Vector3(0, -0.05f, 0), new Vector3(10, 0.1f, 10), FloorLayer);
      // Wall: x from 2.0 to 2.2 and y from 0 to 3.
      GameObject wall = Box(new Vector3(2.1f, 1.5f, 0), new Vector3(0.2f, 3, 10), 0);

      highlight = Make(null, new Vector3(0, 1, 3));
      Renderer renderer = highlight.AddComponent<Renderer>();
      // Two slots replace the Renderer's single default material.
      renderer.materials = new[] { new Material(), new Material() };
      renderer.materials[0].SetColor("_Color", new Color(0.5f, 0.5f, 0.5f));
      renderer.materials[1].SetColor("_Color", new Color(0.8f, 0.2f, 0.1f));
      Set(highlight.AddComponent<PulseHighlight>(), "colorTint", new Color(0.4f, 0.4f, 0, 0));

      // Loaded: every object but the markers, which the pointer shows, comes alive.
      foreach (GameObject o in new[] { rig, cam, left, right, player, floor, wall, highlight })
         o.SetActive(true);
   }

   // Scene objects are built inactive, so that scene data is in place before Awake.
   private static GameObject Make(GameObject parent = null, Vector3 position = default) {
      GameObject o = new GameObject();
      o.SetActive(false);
      // The parent is set before the position, so the position setter stores it relative to the
      // parent.
      if (parent)
         o.transform.SetParent(parent.transform);
      o.transform.position = position;
      return o;
   }

   private GameObject Controller(SteamVR_TrackedObject.EIndex index, float x) {
      GameObject o = Make(rig, new Vector3(x, 1.2f, 0.3f));
      // The index decides which device Input returns: Device1 reads leftDevice, Device2
      // rightDevice.
      o.AddComponent<SteamVR_TrackedObject>().index = index;
      return o;
   }

   private static GameObject Box(Vector3 centre, Vector3 size, int layer) {
      GameObject o = Make(null, centre);
      o.AddComponent<BoxCollider>().size = size;
      o.layer = layer;
      return o;
   }

   // As the scene loader sets a serialized field, private ones too.
   private static void Set(object component, string field, object value) {
      // GetField searches only the runtime type; a name it does not find gives null, and the call
      // then throws a NullReferenceException.
      component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);
   }

   /// <summary>
   /// LookRotation here builds yaw then pitch with no roll, so transform.forward returns the
   /// direction normalised: AtWall gives (1, -0.1, 0) scaled to unit length.
   /// </summary>
   internal void Aim(Vector3 direction) => right.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);

   // Runs a routine on the ViveController and tells how long it took.
   internal IEnumerator Timed(IEnumerator routine, Action<float> took) {
      float start = Time.time;
      // The inner routine is started from here, so it sits later in Engine.routines; Frame resumes
      // newest first, so this routine resumes in the same frame that the inner one ends.
      yield return vive.StartCoroutine(routine);
      // Time.time is scaled game time, so took is a whole number of frames.
      took(Time.time - start);
   }

   internal static void Run(float seconds) {
      // The loop runs while t < seconds, so any duration up to one frame still runs one frame, and
      // Run(0) runs none.
      for (float t = 0; t < seconds; t += FrameTime)
         Engine.Frame(FrameTime);
   }
}

public static class Program {
   public static void Main() {
      Scene s = new Scene();
      // The mask is set before the first frame, so the first read compares it with an empty
      // previous mask and reports a press down.
      s.rightDevice.pressed = SteamVR_Controller.ButtonMask.Touchpad;
      foreach ((string step, Vector3 aim) in new[] { ("Touchpad pressed, aimed at the floor", Scene.AtFloor), ("Aimed at the wall", Scene.AtWall), ("Back at the floor", Scene.AtFloor) }) {
         s.Aim(aim);
         Scene.Run(Scene.FrameTime);
         // If neither marker is active, the bad one is printed.
         GameObject marker = s.goodMarker.activeSelf ? s.goodMarker : s.badMarker;
         // pulses is never cleared, so each line lists every pulse sent since the scene was built.
         Console.WriteLine($"{step}: arc {s.predictor.lineStartColor}, {(marker == s.goodMarker ? "good" : "bad")} marker at {marker.transform.position}, haptic pulses [{string.Join(", ", s.rightDevice.pulses)}]");
      }

      // An empty mask makes the next read report a press up.
      s.rightDevice.pressed = 0;
      Scene.Run(Scene.FrameTime);
      Console.WriteLine($"Touchpad released: sound played {s.audio.isPlaying}, fade {SteamVR_Fade.color} over {SteamVR_Fade.duration} s, rig at {s.rig.transform.position}");
      // Another 16 frames.
      Scene.Run(0.25f);
      Console.WriteLine($"0.25 s later: fade {SteamVR_Fade.color} over {SteamVR_Fade.duration} s, rig at {s.rig.transform.position}, camera at {s.cam.transform.position}");

      // Only touch masks are set, so no press down or up reaches the left device.
      s.leftDevice.touched = SteamVR_Controller.ButtonMask.Trigger | SteamVR_Controller.ButtonMask.Grip | SteamVR_Controller.ButtonMask.Touchpad;
      (s.leftDevice.touchpad, s.leftDevice.trigger) = (new Vector2(0.3f, -0.5f), new Vector2(0.8f, 0));
      Scene.Run(Scene.FrameTime);
      ViveController v = s.vive;
      Console.WriteLine($"Left trigger, grip and touchpad touched: trigger {v.LeftTriggerDown} {v.LeftTriggerAxis}, grip {v.LeftGripDown}, touchpad {v.LeftTouchpadTouchDown} {v.LeftTouchpadAxis}");
      // The callback runs inside a later frame of Run(1), once the vibration routine is done;
      // TriggerHapticPulse caps each recorded duration at 3999.
      v.StartCoroutine(s.Timed(v.PulsingVibration(v.LeftIndex, 3, 0.2f, 0.1f, 0.5f), took =>
         Console.WriteLine($"PulsingVibration on the left controller, 3 of 0.2 s with 0.1 s gaps: {s.leftDevice.pulses.Count} pulses of {s.leftDevice.pulses[0]} µs in {took:F3} s")));
      Scene.Run(1);

      // The pointer again, so that the good marker shows and pulses.
      s.rightDevice.pressed = SteamVR_Controller.ButtonMask.Touchpad;
      // Renderer.materials is a plain field holding this same array, so Highlight reads the
      // current colours each time it is called.
      Material[] materials = s.highlight.GetComponent<Renderer>().materials;
      string Highlight() => string.Join(" ", materials.Select(m => m.GetColor("_Color")));
      // Four steps of 0.125 s, eight frames each, cover 0.5 s.
      for (int i = 0; i < 4; i++) {
         Scene.Run(0.125f);
         Console.WriteLine($"Good marker's tint alpha {s.goodMarker.GetComponent<Renderer>().material.GetColor("_TintColor").a:F3}, highlight {Highlight()}");
      }
      // The behaviour is awake and its object active, so the enabled setter sends OnDisable at
      // once and the next line sees the result without another frame.
      s.highlight.GetComponent<PulseHighlight>().enabled = false;
      Console.WriteLine($"PulseHighlight disabled: {Highlight()}");
   }
}
