using UnityEngine;

public class UnscaledTimeParticle : MonoBehaviour {

	private ParticleSystem particleSystem;
	// Use this for initialization
	void Start () {
		particleSystem = this.GetComponent<ParticleSystem>();
	}
	
	// Update is called once per frame
	void Update () {
		// While paused, advance by real time. The false restart flag continues the current
		// emission instead of starting over.
		if(Time.timeScale < 0.01f)
			particleSystem.Simulate (Time.unscaledDeltaTime, true, false);
	}
}
