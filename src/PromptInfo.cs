/*
 * Drives a prompt dialog with a message and up to three buttons. Configure sets the text and shows
 * a button only when its label is non-null. The click methods report the matching PromptResult to
 * GameController._instance.EndPrompt.
 */
using UnityEngine;
using UnityEngine.UI;

public class PromptInfo : MonoBehaviour {
  public Text message;
  public GameObject positive;
  public GameObject negative;
  public GameObject cancel;
  public Text positiveText;
  public Text negativeText;
  public Text cancelText;

  public string Message {
    get {
      return message.text;
    }
    set {
      message.text = value;
    }
  }

  public bool PositiveShown {
    get {
      return positive.activeSelf;
    }
    set {
      positive.SetActive(value);
    }
  }

  public string PositiveText {
    get {
      return positiveText.text;
    }
    set {
      positiveText.text = value;
    }
  }

  public bool NegativeShown {
    get {
      return negative.activeSelf;
    }
    set {
      negative.SetActive(value);
    }
  }

  public string NegativeText {
    get {
      return negativeText.text;
    }
    set {
      negativeText.text = value;
    }
  }

  public bool CancelShown {
    get {
      return cancel.activeSelf;
    }
    set {
      cancel.SetActive(value);
    }
  }

  public string CancelText {
    get {
      return cancelText.text;
    }
    set {
      cancelText.text = value;
    }
  }

  public void PositiveClick() {
    GameController._instance.EndPrompt(GameController.PromptResult.Positive);
  }

  public void NegativeClick() {
    GameController._instance.EndPrompt(GameController.PromptResult.Negative);
  }

  public void CancelClick() {
    GameController._instance.EndPrompt(GameController.PromptResult.Cancel);
  }

  /// <summary>
  /// Escape chooses among visible buttons in order: cancel first, then negative, then positive;
  /// with none shown it does nothing.
  /// </summary>
  public void Update() {
    if(Input.GetKeyDown(KeyCode.Escape)) {
      if(cancel.activeSelf) {
        CancelClick();
      } else if (negative.activeSelf) {
        NegativeClick();
      } else if (positive.activeSelf) {
        PositiveClick();
      }
    }
  }

  /// <summary>
  /// A null label hides its button; for example, Configure(text, "Yes", "No", null) shows two
  /// buttons, and Escape then answers Negative.
  /// </summary>
  internal void Configure(string message, string p, string n, string c) {
    Message = message;
    PositiveShown = p != null;
    NegativeShown = n != null;
    CancelShown = c != null;
    PositiveText = p;
    NegativeText = n;
    CancelText = c;
  }
}
