/*
 * Makes a renderer flash by blending each material's _Color between its original value and that
 * value plus a serialized tint, and puts the originals back when the component is disabled.
 */
using UnityEngine;

public class PulseHighlight : MonoBehaviour {
   private float t;
   private Renderer meshRenderer;
   [SerializeField]
   private Color colorTint;
   private Color[] baseColors;
   private Color[] tintedColors;

   private float duration = 0.5f; // full blink time in seconds
   private int flip = 1;
   private Color color;

   private void Awake() {
      meshRenderer = GetComponent<Renderer>();
      baseColors = new Color[meshRenderer.materials.Length];
      tintedColors = new Color[meshRenderer.materials.Length];
      for (int i = 0; i < meshRenderer.materials.Length; i++) {
         color = meshRenderer.materials[i].GetColor("_Color");
         baseColors[i] = color;
         // The tint is added, not blended, so it brightens each channel; for example a base grey
         // of 0.5 plus a tint of 0.3 gives 0.8.
         tintedColors[i] = color + colorTint;
      }
   }

   private void OnEnable() {
   }

   private void OnDisable() {
      for (int i = 0; i < meshRenderer.materials.Length; i++) {
         // Writes back the colors stored in Awake, so a disabled highlight leaves no tint behind.
         meshRenderer.materials[i].SetColor("_Color", baseColors[i]);
      }
   }

   private void Update() {
      t += flip * (Time.deltaTime / (duration / Time.timeScale));
      if (t >= 1f || t <= 0f)
         flip *= -1;

      for (int i = 0; i < meshRenderer.materials.Length; i++) {
         meshRenderer.materials[i].SetColor("_Color", Color.Lerp(baseColors[i], tintedColors[i], t));
      }
   }
}
