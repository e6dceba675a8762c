using UnityEngine;


// Just copies the text from a parent GameObject.  Simplifies the logic on the text meshes.
public class CopyTextFromParent : MonoBehaviour
{
    private TextMesh self;
    private TextMesh parent;

	// Use this for initialization
	void Start () {
        self = GetComponent<TextMesh>();
        // Needs a parent; a root object throws here. The copy runs each frame, so parent changes
        // follow with up to one frame of lag.
        parent = transform.parent.GetComponent<TextMesh>();
	}
	
	// Update is called once per frame
	void Update () {
        if (self != null && parent != null)
        {
            self.text = parent.text;
        }
	}
}
