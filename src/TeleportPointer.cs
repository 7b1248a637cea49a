/*
 * Drives a controller's teleport arc. While the pointer button is held, each frame a predicted
 * throw from the controller turns green with a marker if it lands on an allowed layer, and red
 * otherwise. On release, if the green marker is showing, the view fades to black, the rig root
 * moves so the camera sits over the marker, and the view fades back in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Valve.VR;

public class TeleportPointer : MonoBehaviour {
   [SerializeField]
   private float blinkTransitionSpeed = 0.6f;
   [SerializeField]
   private GameObject teleportTargetGood;
   [SerializeField]
   private GameObject teleportTargetBad;
   [SerializeField]
   private AudioSource audioSource;
   /// <summary>
   /// Set by TogglePointer; LateUpdate only predicts the arc while this is true.
   /// </summary>
   private bool emit = false;

   [SerializeField]
   private float force = 10f;
   [SerializeField]
   private LayerMask layerMaskGood;
   private TrajectoryPredictor trajectoryPredictor;
   private Vector3 teleportPosition;
   private int controllerIndex;
   /// <summary>
   /// Remembers that the last hit was red, so the haptic tick fires once on the change to a valid
   /// spot rather than on every frame.
   /// </summary>
   private bool wasRed;
   public bool isChair;
   private Transform cam;
   private Transform player;
   private int layerChair;
   private Quaternion rot;

   void Start() {
      cam = Camera.main.transform;

      layerChair = LayerMask.NameToLayer("Chair");
      player = this.transform.root;
      controllerIndex = (int)GetComponent<SteamVR_TrackedObject>().index;
      trajectoryPredictor = GetComponent<TrajectoryPredictor>();
   }

   private void OnEnable() {
      SteamVR_ControllerEvents controllerEvents = GetComponent<SteamVR_ControllerEvents>();
      // Handlers are added on enable and removed on disable, so a disabled pointer gets no button
      // events.
      controllerEvents.AliasPointerOn += new ControllerClickedEventHandler(EnablePointerBeam);
      controllerEvents.AliasPointerOff += new ControllerClickedEventHandler(DisablePointerBeam);
   }

   private void OnDisable() {
      SteamVR_ControllerEvents controllerEvents = GetComponent<SteamVR_ControllerEvents>();
      controllerEvents.AliasPointerOn -= new ControllerClickedEventHandler(EnablePointerBeam);
      controllerEvents.AliasPointerOff -= new ControllerClickedEventHandler(DisablePointerBeam);
   }

   private void TogglePointer(bool state) {
      emit = state;
      teleportTargetGood.SetActive(state);
      teleportTargetBad.SetActive(state);
      trajectoryPredictor.enabled = state;
   }

   internal IEnumerator FadeCamera(bool isFadeOut, float duration) {
      if (isFadeOut) {
         SteamVR_Fade.Start(Color.black, duration);
      } else {
         SteamVR_Fade.Start(Color.clear, duration);
      }
      // The extra 0.1 s gives the fade time to finish before the caller continues.
      yield return new WaitForSeconds(duration + 0.1f);
   }

   internal IEnumerator DoTeleport(Transform target) {
      audioSource.Play();
      yield return StartCoroutine(FadeCamera(true, 0.1f));
      // Nests the rig root under the camera and the camera under the target, so setting the
      // camera's local position drags the whole rig with it; the hierarchy is then restored with
      // the camera back under the root.
      cam.SetParent(target);
      player.SetParent(cam);
      cam.localPosition = new Vector3(0, target.position.y, 0);
      player.SetParent(null);
      cam.SetParent(player);
      // Seated users keep their current height; standing users have the root's height set to the
      // marker's height.
      if (isChair) {
         player.localPosition = new Vector3(player.localPosition.x, player.localPosition.y, player.localPosition.z);
      } else {
         player.localPosition = new Vector3(player.localPosition.x, target.position.y, player.localPosition.z);
      }

      StartCoroutine(FadeCamera(false, blinkTransitionSpeed));
      yield break;
   }

   private void EnablePointerBeam(object sender, ControllerClickedEventArgs e) {
      TogglePointer(true);
   }

   private void DisablePointerBeam(object sender, ControllerClickedEventArgs e) {
      // Both markers stay active after TogglePointer(true) until the first hit, so releasing
      // before anything is hit does not teleport.
      if (teleportTargetGood.activeSelf && !teleportTargetBad.activeSelf) {
         StartCoroutine(DoTeleport(teleportTargetGood.transform));
      }
      TogglePointer(false);
   }

   void LateUpdate() {
      if (emit) {
         trajectoryPredictor.debugLineDuration = Time.unscaledDeltaTime;
         trajectoryPredictor.Predict3D(this.transform.position, this.transform.forward * this.force, Physics2D.gravity, 0);
         if (trajectoryPredictor.hitInfo3D.collider) {
            // Turns the hit object's layer into a single bit to test against the allowed mask; for
            // example, layer 8 gives 256.
            int hitMask = 1 << trajectoryPredictor.hitInfo3D.collider.gameObject.layer;

            teleportPosition = trajectoryPredictor.hitInfo3D.point;
            teleportPosition.y -= 0.06f;
            if ((layerMaskGood.value & hitMask) > 0) {
               if (wasRed) {
                  wasRed = false;
                  SteamVR_Controller.Input(controllerIndex).TriggerHapticPulse(1000, EVRButtonId.k_EButton_Axis0);
               }
               trajectoryPredictor.lineStartColor = Color.green;
               trajectoryPredictor.lineEndColor = Color.green;
               teleportTargetGood.transform.position = teleportPosition;
               // Faces the marker back toward the controller; clearing the x and z quaternion
               // parts keeps only a turn about the vertical axis.
               rot = Quaternion.LookRotation(this.transform.position - teleportPosition, Vector3.up);
               rot.x = 0;
               rot.z = 0;
               teleportTargetGood.transform.rotation = rot;
               teleportTargetGood.SetActive(true);
               teleportTargetBad.SetActive(false);
            } else {
               wasRed = true;
               trajectoryPredictor.lineStartColor = Color.red;
               trajectoryPredictor.lineEndColor = Color.red;
               teleportTargetBad.transform.position = teleportPosition;
               teleportTargetGood.SetActive(false);
               teleportTargetBad.SetActive(true);
            }
         }
      }
   }
}
