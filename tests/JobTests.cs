/*
 * Each test builds a new Scene, and its Engine.NewScene call resets the static objects,
 * coroutines, clock, devices and fade, so no test sees another's state. A test then sets button
 * masks and axes on the devices, aims the right controller, runs whole frames, and asserts on the
 * markers, colours, fade, rig and camera, recorded haptic pulses and ViveController's fields.
 * Press and Frame are the shared steps. Same compares text forms, so the rounding in ToString sets
 * the tolerance.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each job through the scene that the example builds, run by the engine stand-in's frames.
public class JobTests {
   /// <summary>
   /// One frame of 1/64 s.
   /// </summary>
   private static void Frame() => Scene.Run(Scene.FrameTime);

   private static void Press(Scene s, Vector3 direction) {
      // The aim is set before the press and the frame, so the frame that reports the press down
      // already has the new aim.
      s.Aim(direction);
      s.rightDevice.pressed = SteamVR_Controller.ButtonMask.Touchpad;
      Frame();
   }

   // Compares as the stand-in prints: vectors to 0.01, colours to 0.001.
   private static void Same(object expected, object actual) => Assert.Equal($"{expected}", $"{actual}");

   [Fact]
   public void PulseAlphaRunsEveryTintAlphaFromATenthToFourTimesItsStartAndBack() {
      Scene s = new Scene();
      Renderer renderer = s.goodMarker.GetComponent<Renderer>();
      // A second slot checks that every material's tint alpha is driven; its alpha starts at 0,
      // because GetColor returns default for an unset name.
      renderer.materials = new[] { renderer.material, new Material() };
      Press(s, Scene.AtFloor);
      // Starting alpha 0.2: the peak is 0.8, reached in 0.5 s.
      foreach ((float seconds, float alpha) in new[] { (0.25f, 0.45f), (0.25f, 0.8f), (0.5f, 0.1f) }) {
         // The durations add up, so the checks fall 0.25 s, 0.5 s and 1 s after the press.
         Scene.Run(seconds);
         Assert.All(renderer.materials, m => Assert.Equal(alpha, m.GetColor("_TintColor").a, 3));
      }
   }

   [Fact]
   public void PulseHighlightRunsEachSlotToItsBasePlusTintAndRestoresItWhenDisabled() {
      Scene s = new Scene();
      Material[] materials = s.highlight.GetComponent<Renderer>().materials;
      // The highlight is active from construction, so its clock starts there.
      Scene.Run(0.5f);
      // Base (0.8, 0.2, 0.1) plus tint (0.4, 0.4, 0) gives (1.2, 0.6, 0.1); the tint's alpha of 0
      // leaves alpha at 1, the default of the expected Color.
      Same(new Color(1.2f, 0.6f, 0.1f), materials[1].GetColor("_Color"));
      // Back at the base after 1 s, then half way up again.
      Scene.Run(0.75f);
      // At 1.25 s slot 0 is its base of 0.5 plus half the tint, 0.2, in red and green.
      Same(new Color(0.7f, 0.7f, 0.5f), materials[0].GetColor("_Color"));
      // OnDisable is sent at once, so the restore is checked without running a frame.
      s.highlight.GetComponent<PulseHighlight>().enabled = false;
      Same(new Color(0.5f, 0.5f, 0.5f), materials[0].GetColor("_Color"));
      Same(new Color(0.8f, 0.2f, 0.1f), materials[1].GetColor("_Color"));
   }

   [Fact]
   public void AimingShowsTheMarkerOfTheHitLayerAndPulsesOnlyFromRedToGreen() {
      Scene s = new Scene();
      Vector3 below = new Vector3(0, 0.06f, 0);
      Press(s, Scene.AtFloor);
      Assert.Equal(Color.green, s.predictor.lineStartColor);
      Assert.Equal((true, false), (s.goodMarker.activeSelf, s.badMarker.activeSelf));
      Vector3 marker = s.goodMarker.transform.position;
      // The floor hit is at y 0, so the good marker is expected at y -0.06 under the hit's x and
      // z.
      Same(new Vector3(s.predictor.hitInfo3D.point.x, -0.06f, s.predictor.hitInfo3D.point.z), marker);
      // Flat, and turned toward the controller.
      Vector3 facing = s.goodMarker.transform.forward, toController = s.right.transform.position - marker;
      Assert.Equal(0, facing.y, 3);
      // A zero cross product in the xz plane makes facing parallel to the line to the controller;
      // the positive dot product below rules out facing away.
      Assert.Equal(0, facing.x * toController.z - facing.z * toController.x, 3);
      Assert.True(facing.x * toController.x + facing.z * toController.z > 0);
      Assert.Empty(s.rightDevice.pulses);

      s.Aim(Scene.AtWall);
      Frame();
      // lineStartColor was checked on the first press and lineEndColor here, so the test covers
      // both ends.
      Assert.Equal(Color.red, s.predictor.lineEndColor);
      Assert.Equal((false, true), (s.goodMarker.activeSelf, s.badMarker.activeSelf));
      Same(s.predictor.hitInfo3D.point - below, s.badMarker.transform.position);

      s.Aim(Scene.AtFloor);
      Frame();
      Frame();
      Assert.Equal(Color.green, s.predictor.lineEndColor);
      // Exactly one pulse of 1000 µs over the whole test: for the change from red back to green,
      // while the first green gave none.
      Assert.Equal(new ushort[] { 1000 }, s.rightDevice.pulses);
   }

   [Theory]
   [InlineData(false)]
   [InlineData(true)]
   public void ReleaseOnTheGoodMarkerFadesOutMovesTheRigThenFadesIn(bool isChair) {
      Scene s = new Scene();
      s.pointer.isChair = isChair;
      Press(s, Scene.AtFloor);
      Vector3 target = s.goodMarker.transform.position;
      s.rightDevice.pressed = 0;
      // On the release frame the sound and the fade to black have started, but the rig has not
      // moved yet.
      Frame();
      Assert.True(s.audio.isPlaying);
      Assert.Equal(Color.black, SteamVR_Fade.color);
      Same(new Vector3(0, 0, 0), s.rig.transform.position);

      Scene.Run(0.25f);
      Assert.Equal((Color.clear, 0.6f), (SteamVR_Fade.color, SteamVR_Fade.duration));
      // The camera is first put at the marker's height above the marker; then the rig, out of
      // chair mode, takes the marker's height.
      float rig = isChair ? 2 * target.y - 1.7f : target.y;
      // The camera, not the rig, is expected over the marker's x and z, so the rig ends offset by
      // the camera's local (0.1, -0.2).
      Same(new Vector3(target.x, rig + 1.7f, target.z), s.cam.transform.position);
   }

   [Fact]
   public void ReleaseOnTheBadMarkerOnlyHidesTheMarkersAndADisabledPointerDoesNotAnswer() {
      Scene s = new Scene();
      Press(s, Scene.AtWall);
      s.rightDevice.pressed = 0;
      // Half a second, twice the 0.25 s that the teleport in the test above is given.
      Scene.Run(0.5f);
      Assert.False(s.goodMarker.activeSelf || s.badMarker.activeSelf || s.audio.isPlaying);
      Assert.Equal(Color.clear, SteamVR_Fade.color);
      Same(new Vector3(0, 0, 0), s.rig.transform.position);
      // Released with no hit: no teleport.
      Press(s, new Vector3(0, 1, -1));
      s.rightDevice.pressed = 0;
      Frame();
      Assert.False(s.audio.isPlaying);
      // Disabling sends OnDisable at once; the press that follows must show neither marker.
      s.pointer.enabled = false;
      Press(s, Scene.AtFloor);
      Assert.False(s.goodMarker.activeSelf || s.badMarker.activeSelf);
   }

   [Theory]
   [InlineData("Left")]
   [InlineData("Right")]
   public void ViveControllerLatchesEachButtonAndReadsTheAxesOnlyWhileInUse(string side) {
      Scene s = new Scene();
      // Reads ViveController's private fields by name, for example LeftTriggerDown or
      // RightTouchpadAxis.
      object Read(string field) => typeof(ViveController).GetField(side + field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s.vive);
      void Latched(bool down, params string[] buttons) {
         // Down and Up must be opposite: (true, false) while touched, (false, true) after release.
         Assert.All(buttons, b => Assert.Equal((down, !down), ((bool)Read(b + "Down"), (bool)Read(b + "Up"))));
      }
      SteamVR_Controller.Device device = side == "Left" ? s.leftDevice : s.rightDevice;
      string[] touches = { "Trigger", "ApplicationMenu", "Grip", "TouchpadTouch" };
      Vector2 pad = new Vector2(0.3f, -0.5f), pull = new Vector2(0.8f, 0);
      (device.touchpad, device.trigger) = (pad, pull);
      // All four touch bits at once; Touchpad is the bit for both the touch and the click.
      device.touched = SteamVR_Controller.ButtonMask.Trigger | SteamVR_Controller.ButtonMask.ApplicationMenu
         | SteamVR_Controller.ButtonMask.Grip | SteamVR_Controller.ButtonMask.Touchpad;
      Frame();
      Frame();
      Latched(true, touches);
      // A touch alone must not set the click.
      Assert.False((bool)Read("TouchpadClickDown"));
      Assert.Equal((pad, pull), (Read("TouchpadAxis"), Read("TriggerAxis")));

      (device.touched, device.pressed) = (0, SteamVR_Controller.ButtonMask.Touchpad);
      Frame();
      Frame();
      Latched(false, touches);
      Latched(true, "TouchpadClick");
      // Once untouched, the trigger axis reads zero, while the pad axis keeps its value because
      // the pad is still pressed.
      Assert.Equal((pad, Vector2.zero), (Read("TouchpadAxis"), Read("TriggerAxis")));

      device.pressed = 0;
      Frame();
      Latched(false, "TouchpadClick");
      Assert.Equal(Vector2.zero, Read("TouchpadAxis"));
   }

   [Fact]
   public void ViveControllerDoesNotReadAControllerWhoseIndexIsNotAboveZero() {
      Scene s = new Scene();
      s.left.GetComponent<SteamVR_TrackedObject>().index = SteamVR_TrackedObject.EIndex.Hmd;
      // Device 0 and device 1 both report the trigger touched, so the left side must read neither
      // of them.
      SteamVR_Controller.Input(0).touched = s.leftDevice.touched = SteamVR_Controller.ButtonMask.Trigger;
      Frame();
      Assert.Equal((false, 0), (s.vive.LeftTriggerDown, s.vive.LeftIndex));
   }

   [Fact]
   public void LongVibrationPulsesEachFrameAndPulsingVibrationLeavesGapsOnlyBetweenPulses() {
      Scene s = new Scene();
      // One frame runs first, so every behaviour has had its Start before the routines begin.
      Frame();
      s.vive.StartCoroutine(s.vive.LongVibration(2, 0.25f, 0.5f));
      // The first argument picks the device: these land on rightDevice and the pulsing ones on
      // leftDevice, as the asserts expect; the zero-length calls add nothing.
      s.vive.StartCoroutine(s.vive.LongVibration(2, 0, 0.5f));
      // -1 lies outside the asserted range, so a Timed routine that never finishes fails the test.
      float elapsed = -1;
      s.vive.StartCoroutine(s.vive.PulsingVibration(1, 0, 0.2f, 0.1f, 0.5f));
      s.vive.StartCoroutine(s.Timed(s.vive.PulsingVibration(1, 3, 0.2f, 0.1f, 2), took => elapsed = took));
      Scene.Run(1);
      // 13 frames of 1/64 s a pulse; 0.8 s, and less than a frame for each pulse and gap beside.
      Assert.Equal(Enumerable.Repeat((ushort)3999, 3 * 13), s.leftDevice.pulses);
      // 16 frames are 0.25 s at 1/64 s.
      Assert.Equal(Enumerable.Repeat((ushort)1999, 16), s.rightDevice.pulses);
      Assert.InRange(elapsed, 0.8f, 0.8f + 5 * Scene.FrameTime);
   }
}
