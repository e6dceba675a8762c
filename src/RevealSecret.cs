/*
 * Fades the alpha of this object's renderer materials toward a target. ContactCountChange sets the
 * target to minAlpha while anything on detectLayers is in contact, and to maxAlpha otherwise.
 * OnSecretReveal is raised only when that contact state flips.
 */
using System;
using UnityEngine;

public class RevealSecret : DetectContact
{
  public event Action<bool> OnSecretReveal;
  public LayerMask detectLayers;
  public float maxAlpha = 1f;
  public float minAlpha = 0f;
  public float changeSpeed = 1f;
  public float targetAlpha = 1f;
  public float currentAlpha;
  protected Renderer renderer;
  /// <summary>
  /// Starts false, so no event is raised until contact is first detected.
  /// </summary>
  private bool lastReveal;

  /// <summary>
  /// Starts at targetAlpha with no fade. Renderer.materials gives this renderer its own material
  /// instances, so other objects using the same material are not changed.
  /// </summary>
  protected virtual void Start()
  {
    renderer = GetComponent<Renderer>();
    currentAlpha = targetAlpha;
    foreach (Material m in renderer.materials)
    {
      Color c = m.color;
      m.color = new Color(c.r, c.g, c.b, currentAlpha);
    }
  }

  void Update()
  {
    bool changed = false;
    // Steps by changeSpeed alpha per second and clamps at the target; for example, going from 1
    // toward 0 at speed 2 with 0.1 s frames gives 0.8, 0.6 and so on, stopping at 0.
    if (currentAlpha < targetAlpha)
    {
      currentAlpha = Mathf.Min(targetAlpha, currentAlpha + changeSpeed * Time.deltaTime);
      changed = true;
    }
    else 
    if (currentAlpha > targetAlpha)
    {
      currentAlpha = Mathf.Max(targetAlpha, currentAlpha - changeSpeed * Time.deltaTime);
      changed = true;
    }
    if (changed)
    {
      foreach (Material m in renderer.materials)
      {
        Color c = m.color;
        m.color = new Color(c.r, c.g, c.b, currentAlpha);
      }
    }
  }

  protected override void ContactCountChange(int layer, int newCount)
  {
    bool contactDetected = Any(detectLayers);
    targetAlpha = contactDetected ? minAlpha : maxAlpha;
    if (OnSecretReveal != null && lastReveal != contactDetected)
    {
      OnSecretReveal(contactDetected);
    }
    lastReveal = contactDetected;
  }
}
