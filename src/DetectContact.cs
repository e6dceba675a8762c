using UnityEngine;

/// <summary>
/// Counts what touches this object per layer, from 2D trigger and collision messages, and reports
/// every change of a count to ContactCountChange.
/// </summary>
public abstract class DetectContact : MonoBehaviour
{
  private readonly int[] contacts = new int[32];

  /// <summary>
  /// Called after the count of a layer changed; newCount is the count now.
  /// </summary>
  protected virtual void ContactCountChange(int layer, int newCount)
  {
  }

  /// <summary>
  /// True when any layer in the mask has at least one contact.
  /// </summary>
  protected bool Any(LayerMask mask)
  {
    int bits = mask;
    for (int layer = 0; layer < contacts.Length; layer++)
    {
      if (contacts[layer] > 0 && (bits & (1 << layer)) != 0)
      {
        return true;
      }
    }
    return false;
  }

  void OnTriggerEnter2D(Collider2D other)
  {
    ChangeCount(other.gameObject, 1);
  }

  void OnTriggerExit2D(Collider2D other)
  {
    ChangeCount(other.gameObject, -1);
  }

  void OnCollisionEnter2D(Collision2D collision)
  {
    ChangeCount(collision.collider.gameObject, 1);
  }

  void OnCollisionExit2D(Collision2D collision)
  {
    ChangeCount(collision.collider.gameObject, -1);
  }

  private void ChangeCount(GameObject other, int delta)
  {
    int layer = other.layer;
    if (layer < 0 || layer >= contacts.Length)
    {
      return;
    }
    // An exit without a matching enter leaves the count at zero and reports nothing.
    int newCount = Mathf.Max(0, contacts[layer] + delta);
    if (newCount == contacts[layer])
    {
      return;
    }
    contacts[layer] = newCount;
    ContactCountChange(layer, newCount);
  }
}
