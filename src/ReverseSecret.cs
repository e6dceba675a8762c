/*
 * Runs the reveal effect in reverse: the target renderer's alpha starts at 1 and aims for 0 until
 * Any(detectLayers) holds on a contact change.
 */
using UnityEngine;

public class ReverseSecret : RevealSecret {

	public Renderer targetMaterials;
	
	bool closed;

	protected override void Start () {
		renderer = targetMaterials;
		currentAlpha = 1.0f;
		targetAlpha = 0.0f;
	}
	
	protected override void ContactCountChange (int layer, int newCount) {
		if (closed) {
			return;
		} else if (Any(detectLayers)) {
			// Latches for good, since later contact changes return early.
			closed = true;
			targetAlpha = 1.0f;
			var c = targetMaterials.GetComponent<Collider2D>();
			if (c) {
				c.isTrigger = false;
			}
		} else {
			targetAlpha = 0;
		}
	}

}
