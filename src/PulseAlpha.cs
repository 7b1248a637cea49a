/*
 * Makes this renderer's tint blink by sweeping the _TintColor alpha of all its materials between
 * 0.1 and four times the alpha read at startup.
 */
using UnityEngine;

public class PulseAlpha : MonoBehaviour {
   private float t;
   private Renderer meshRenderer;
   private float duration = 0.5f; // full blink time in seconds
   private int flip = 1;
   private Color color;
   private Color colorMoreAlpha;

   private void Awake() {
      meshRenderer = GetComponent<Renderer>();
      color = meshRenderer.material.GetColor("_TintColor");
      colorMoreAlpha = color;
      colorMoreAlpha.a *= 4;
   }

   private void Update() {
      color = meshRenderer.material.GetColor("_TintColor");
      color.a = 0.1f;

      // t ping-pongs: it climbs until it reaches 1, then flip changes sign and t falls back toward
      // 0, where it turns again.
      t += flip * (Time.deltaTime / (duration / Time.timeScale));
      if (t >= 1f || t <= 0f)
         flip *= -1;

      for (int i = 0; i < meshRenderer.materials.Length; i++) {
         meshRenderer.materials[i].SetColor("_TintColor", Color.Lerp(color, colorMoreAlpha, t));
      }
   }
}
