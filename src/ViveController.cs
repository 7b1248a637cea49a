/*
 * Polls both SteamVR controllers every frame and exposes their button state as latched flags and
 * axis values that other scripts read directly. For each hand, a press edge sets the Down flag and
 * clears the Up flag, and a release edge does the reverse, so both flags hold their values between
 * edges. It also offers coroutines for a steady haptic buzz and for a series of buzzes separated
 * by gaps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;

internal class ViveController : MonoBehaviour {
   [SerializeField]
   internal Transform Right, Left;

   /// <summary>
   /// Filled in Awake from the Left and Right transforms, which must both carry a
   /// SteamVR_TrackedObject.
   /// </summary>
   private SteamVR_TrackedObject ViveControllerRightTracker;
   private SteamVR_TrackedObject ViveControllerLeftTracker;
   /// <summary>
   /// Fetched again on every Update from the tracker's current index.
   /// </summary>
   private SteamVR_Controller.Device RightDevice, LeftDevice;

   //VIVE//
   internal int LeftIndex, RightIndex;

   //RIGHT//
   internal bool RightTriggerDown, RightTriggerUp;

   internal bool RightApplicationMenuDown, RightApplicationMenuUp;

   internal bool RightGripDown, RightGripUp;

   internal bool RightTouchpadClickDown, RightTouchpadClickUp;

   internal bool RightTouchpadTouchDown, RightTouchpadTouchUp;

   /// <summary>
   /// Touchpad position, reset to zero whenever the pad is neither touched nor clicked.
   /// </summary>
   internal Vector2 RightTouchpadAxis;
   /// <summary>
   /// Trigger pull read from Axis1; it is zero unless the trigger Down flag is set.
   /// </summary>
   internal Vector2 RightTriggerAxis;

   //LEFT//
   internal bool LeftTriggerDown, LeftTriggerUp;

   internal bool LeftApplicationMenuDown, LeftApplicationMenuUp;

   internal bool LeftGripDown, LeftGripUp;

   internal bool LeftTouchpadClickDown, LeftTouchpadClickUp;

   internal bool LeftTouchpadTouchDown, LeftTouchpadTouchUp;

   internal Vector2 LeftTouchpadAxis;
   internal Vector2 LeftTriggerAxis;

   void Awake() {
      ViveControllerLeftTracker = Left.GetComponent<SteamVR_TrackedObject>();
      ViveControllerRightTracker = Right.GetComponent<SteamVR_TrackedObject>();
   }

   void Update() {

      //Device index
      if ((int)ViveControllerLeftTracker.index > 0) {
         // Skipped while the tracker's index is not above zero, leaving all Left fields at their
         // last values.
         LeftIndex = (int)ViveControllerLeftTracker.index;
         LeftDevice = SteamVR_Controller.Input(LeftIndex);
         // Trigger, menu and grip edges come from touch events, while the touchpad has separate
         // touch and press (click) pairs.
         if (LeftDevice.GetTouchDown(SteamVR_Controller.ButtonMask.Trigger)) {
            LeftTriggerDown = true;
            LeftTriggerUp = false;
         } else if (LeftDevice.GetTouchUp(SteamVR_Controller.ButtonMask.Trigger)) {
            LeftTriggerDown = false;
            LeftTriggerUp = true;
         }
         if (LeftDevice.GetTouchDown(SteamVR_Controller.ButtonMask.ApplicationMenu)) {
            LeftApplicationMenuDown = true;
            LeftApplicationMenuUp = false;
         } else if (LeftDevice.GetTouchUp(SteamVR_Controller.ButtonMask.ApplicationMenu)) {
            LeftApplicationMenuDown = false;
            LeftApplicationMenuUp = true;
         }
         if (LeftDevice.GetTouchDown(SteamVR_Controller.ButtonMask.Grip)) {
            LeftGripDown = true;
            LeftGripUp = false;
         } else if (LeftDevice.GetTouchUp(SteamVR_Controller.ButtonMask.Grip)) {
            LeftGripUp = true;
            LeftGripDown = false;
         }
         if (LeftDevice.GetTouchDown(SteamVR_Controller.ButtonMask.Touchpad)) {
            LeftTouchpadTouchDown = true;
            LeftTouchpadTouchUp = false;
         } else if (LeftDevice.GetTouchUp(SteamVR_Controller.ButtonMask.Touchpad)) {
            LeftTouchpadTouchUp = true;
            LeftTouchpadTouchDown = false;
         }
         if (LeftDevice.GetPressDown(SteamVR_Controller.ButtonMask.Touchpad)) {
            LeftTouchpadClickDown = true;
            LeftTouchpadClickUp = false;
         } else if (LeftDevice.GetPressUp(SteamVR_Controller.ButtonMask.Touchpad)) {
            LeftTouchpadClickUp = true;
            LeftTouchpadClickDown = false;
         }
         // Reads the pad position while it is either touched or clicked.
         if (LeftTouchpadClickDown || LeftTouchpadTouchDown) {
            LeftTouchpadAxis = LeftDevice.GetAxis(EVRButtonId.k_EButton_Axis0);
         } else {
            LeftTouchpadAxis = Vector2.zero;
         }
         if (LeftTriggerDown) {
            LeftTriggerAxis = LeftDevice.GetAxis(EVRButtonId.k_EButton_Axis1);
         } else {
            LeftTriggerAxis = Vector2.zero;
         }
      }


      // Mirrors the Left block for the right controller.
      if ((int)ViveControllerRightTracker.index > 0) {
         RightIndex = (int)ViveControllerRightTracker.index;
         RightDevice = SteamVR_Controller.Input(RightIndex);
         if (RightDevice.GetTouchDown(SteamVR_Controller.ButtonMask.Trigger)) {
            RightTriggerDown = true;
            RightTriggerUp = false;
         } else if (RightDevice.GetTouchUp(SteamVR_Controller.ButtonMask.Trigger)) {
            RightTriggerDown = false;
            RightTriggerUp = true;
         }
         if (RightDevice.GetTouchDown(SteamVR_Controller.ButtonMask.ApplicationMenu)) {
            RightApplicationMenuDown = true;
            RightApplicationMenuUp = false;
         } else if (RightDevice.GetTouchUp(SteamVR_Controller.ButtonMask.ApplicationMenu)) {
            RightApplicationMenuDown = false;
            RightApplicationMenuUp = true;
         }
         if (RightDevice.GetTouchDown(SteamVR_Controller.ButtonMask.Grip)) {
            RightGripDown = true;
            RightGripUp = false;
         } else if (RightDevice.GetTouchUp(SteamVR_Controller.ButtonMask.Grip)) {
            RightGripDown = false;
            RightGripUp = true;
         }
         if (RightDevice.GetTouchDown(SteamVR_Controller.ButtonMask.Touchpad)) {
            RightTouchpadTouchDown = true;
            RightTouchpadTouchUp = false;
         } else if (RightDevice.GetTouchUp(SteamVR_Controller.ButtonMask.Touchpad)) {
            RightTouchpadTouchDown = false;
            RightTouchpadTouchUp = true;
         }
         if (RightDevice.GetPressDown(SteamVR_Controller.ButtonMask.Touchpad)) {
            RightTouchpadClickDown = true;
            RightTouchpadClickUp = false;
         } else if (RightDevice.GetPressUp(SteamVR_Controller.ButtonMask.Touchpad)) {
            RightTouchpadClickDown = false;
            RightTouchpadClickUp = true;
         }
         if (RightTouchpadClickDown || RightTouchpadTouchDown) {
            RightTouchpadAxis = RightDevice.GetAxis(EVRButtonId.k_EButton_Axis0);
         } else {
            RightTouchpadAxis = Vector2.zero;
         }
         // Because the Down flag follows touch edges, the trigger axis is read from the first
         // touch, not only from a full press.
         if (RightTriggerDown) {
            RightTriggerAxis = RightDevice.GetAxis(EVRButtonId.k_EButton_Axis1);
         } else {
            RightTriggerAxis = Vector2.zero;
         }
      }

   }

   /// <summary>
   /// Sends one haptic pulse each frame until the frame times add up to length seconds. Strength 0
   /// to 1 maps to a pulse of 0 to 3999 microseconds; for example, 0.5 gives 1999 after the cast
   /// drops the fraction.
   /// </summary>
   internal IEnumerator LongVibration(int index, float length, float strength) {
      for (float i = 0; i < length; i += Time.deltaTime) {
         SteamVR_Controller.Input(index).TriggerHapticPulse((ushort)Mathf.Lerp(0, 3999, strength));
         yield return null;
      }
   }

   /// <summary>
   /// Runs vibrationCount buzzes with a wait only between them, so 3 buzzes of 0.2 s with 0.1 s
   /// gaps take about 0.8 s; a count of zero or less does nothing.
   /// </summary>
   internal IEnumerator PulsingVibration(int index, int vibrationCount, float vibrationLength, float gapLength, float strength) {
      strength = Mathf.Clamp01(strength);
      for (int i = 0; i < vibrationCount; i++) {
         if (i != 0) {
            yield return new WaitForSeconds(gapLength);
         }

         // Waits for each buzz to finish before the next gap starts.
         yield return StartCoroutine(LongVibration(index, vibrationLength, strength));
      }
   }

}
