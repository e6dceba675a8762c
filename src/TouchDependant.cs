/*
 * Deactivates its GameObject on Start, choosing which flag applies by touch support.
 */
using UnityEngine;

public class TouchDependant : MonoBehaviour {
    public bool DisableIfTouch = false;
    public bool DisableIfNonTouch = true;

    private void Start() {
        // Counts as touch only if multi-touch is also enabled.
        bool isTouch = Input.touchSupported && Input.multiTouchEnabled;
        if (isTouch ? DisableIfTouch : DisableIfNonTouch) {
            gameObject.SetActive(false);
        }
    }
}
