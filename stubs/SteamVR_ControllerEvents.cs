// Replacement for the controller toolkit's events: beside the controller's SteamVR_TrackedObject, it
// raises AliasPointerOn when the pointer button (the touchpad press) goes down and AliasPointerOff
// when it comes up.
using UnityEngine;

public struct ControllerClickedEventArgs { }

public delegate void ControllerClickedEventHandler(object sender, ControllerClickedEventArgs e);

public class SteamVR_ControllerEvents : MonoBehaviour {
   public event ControllerClickedEventHandler AliasPointerOn, AliasPointerOff;
   private SteamVR_TrackedObject trackedObject;

   private void Awake() {
      trackedObject = GetComponent<SteamVR_TrackedObject>();
   }

   private void Update() {
      SteamVR_Controller.Device device = SteamVR_Controller.Input((int)trackedObject.index);
      if (device.GetPressDown(SteamVR_Controller.ButtonMask.Touchpad))
         AliasPointerOn?.Invoke(this, new ControllerClickedEventArgs());
      if (device.GetPressUp(SteamVR_Controller.ButtonMask.Touchpad))
         AliasPointerOff?.Invoke(this, new ControllerClickedEventArgs());
   }
}
