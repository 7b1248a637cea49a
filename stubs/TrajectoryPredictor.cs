// Replacement for the trajectory predictor: follows the ballistic arc from start in small time steps,
// casting a line from each point to the next, and leaves the first hit in hitInfo3D.
using UnityEngine;

public class TrajectoryPredictor : MonoBehaviour {
   public float debugLineDuration;
   public Color lineStartColor, lineEndColor;
   public RaycastHit hitInfo3D;
   private const float step = 0.02f;
   private const int maxSteps = 500;

   public void Predict3D(Vector3 start, Vector3 velocity, Vector3 gravity, float linearDrag) {
      for (int i = 0; i < maxSteps; i++) {
         Vector3 next = start + velocity * step;
         if (Physics.Linecast(start, next, out hitInfo3D))
            return;
         start = next;
         velocity = (velocity + gravity * step) * Mathf.Clamp01(1 - linearDrag * step);
      }
   }
}
