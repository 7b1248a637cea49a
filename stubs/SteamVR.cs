// Stand-in for SteamVR and its controllers: each device holds what the example or a test says the
// hardware reports, and records the haptic pulses that it is sent; the fade records what it was last
// asked for.
using System;
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;

namespace Valve.VR {
   public enum EVRButtonId {
      k_EButton_ApplicationMenu = 1, k_EButton_Grip = 2, k_EButton_Axis0 = 32, k_EButton_Axis1 = 33
   }
}

public class SteamVR_TrackedObject : MonoBehaviour {
   public enum EIndex { None = -1, Hmd, Device1, Device2 }
   public EIndex index = EIndex.None;
}

public static class SteamVR_Controller {
   internal static readonly Dictionary<int, Device> devices = new();

   public static class ButtonMask {
      public const ulong ApplicationMenu = 1ul << (int)EVRButtonId.k_EButton_ApplicationMenu;
      public const ulong Grip = 1ul << (int)EVRButtonId.k_EButton_Grip;
      public const ulong Touchpad = 1ul << (int)EVRButtonId.k_EButton_Axis0;
      public const ulong Trigger = 1ul << (int)EVRButtonId.k_EButton_Axis1;
   }

   public static Device Input(int index) {
      if (!devices.TryGetValue(index, out Device device))
         devices[index] = device = new Device();
      return device;
   }

   public class Device {
      // What the hardware reports: the masks of pressed and touched buttons, and the two axes.
      public ulong pressed, touched;
      public Vector2 touchpad, trigger;
      public readonly List<ushort> pulses = new();
      private ulong wasPressed, wasTouched, pressDown, pressUp, touchDown, touchUp;
      private int frame = -1;

      // The buttons are read once a frame; Down and Up compare that read with the one before.
      private Device Read() {
         if (frame != Time.frameCount) {
            frame = Time.frameCount;
            (pressDown, pressUp, wasPressed) = (pressed & ~wasPressed, wasPressed & ~pressed, pressed);
            (touchDown, touchUp, wasTouched) = (touched & ~wasTouched, wasTouched & ~touched, touched);
         }
         return this;
      }

      public bool GetPressDown(ulong mask) => (Read().pressDown & mask) != 0;
      public bool GetPressUp(ulong mask) => (Read().pressUp & mask) != 0;
      public bool GetTouchDown(ulong mask) => (Read().touchDown & mask) != 0;
      public bool GetTouchUp(ulong mask) => (Read().touchUp & mask) != 0;
      public Vector2 GetAxis(EVRButtonId buttonId = EVRButtonId.k_EButton_Axis0) => buttonId == EVRButtonId.k_EButton_Axis1 ? trigger : touchpad;

      public void TriggerHapticPulse(ushort durationMicroSec = 500, EVRButtonId buttonId = EVRButtonId.k_EButton_Axis0) =>
         pulses.Add(Math.Min(durationMicroSec, (ushort)3999));
   }
}

public static class SteamVR_Fade {
   public static Color color;
   public static float duration;

   public static void Start(Color newColor, float duration) => (color, SteamVR_Fade.duration) = (newColor, duration);
}
