/*
 * A collectible light piece. A CircleCollider2D entering its trigger records undo state and
 * reports the pickup. The piece then accelerates toward that collider until within its radius plus
 * one frame's step, where it activates, hides and spawns a chime. An end star instead stays put,
 * stops the ball, speeds up its darkness particles and activates after two seconds. With a
 * SecretCover, child sprites other than Image fade as the secret is revealed or hidden.
 */
using UnityEngine;
using System.Linq;
using System;

using Random = UnityEngine.Random;

public class PieceOfLight : MonoBehaviour {

	public RevealSecret SecretCover;

	public float changeSpeed = 1;

	protected float targetAlpha, currentAlpha;

	private SpriteRenderer[] renderers;

	public float acceleration;

	private bool approaching;
	private float speed;
	private CircleCollider2D player;

	private GameController controller;

    public bool isGoldStar;
    public bool isEndStar;
    public Color disabledColor;
    public GameObject ChimePrefab;
    public GameObject[] Lights;
    public ParticleSystem EndPieceDarkness, EndPieceLight;

	private Vector3 originalPosition;

    public SpriteRenderer Image;

	// Use this for initialization
	void Start () {
        controller = GameController._instance;
		originalPosition = transform.position;
        foreach (var light in Lights) {
            light.SetActive(true);
        }
		if(SecretCover != null) {
			SecretCover.OnSecretReveal += this.OnSecretReveal;
			renderers = GetComponentsInChildren<SpriteRenderer>().Except(new [] {Image}).ToArray();
			// Starts at targetAlpha, 0 unless set, so covered pieces begin hidden with no fade.
			currentAlpha = targetAlpha;
			foreach(var sr in renderers) {
				var c = sr.color;
				sr.color = new Color(c.r,c.g,c.b,currentAlpha);
			}
		}
	}

	void AfterUndo()
	{
		transform.position = originalPosition;
		approaching = false;
        if (isEndStar && EndPieceDarkness != null)
        {
            EndPieceDarkness.enableEmission = true;
        }
	}

    void StartPlaying()
    {
        if (isGoldStar)
        {
            GameController.GlobalData.GetSaveData((result, data) =>
            {
                SaveData.LevelData levelData;
                if (data.GetLevelData(Application.loadedLevelName, out levelData))
                {
                    // Gold star already earned for this level: Image shows disabledColor.
                    if (levelData.hasGoldStar)
                    {
                        Image.color = this.disabledColor;
                    }
                }
            });

        }
    }

	void OnDestroy()
	{
		if(SecretCover != null) {
			SecretCover.OnSecretReveal -= this.OnSecretReveal;
		}
	}
	
	// Update is called once per frame
	void Update () {
        // While paused, neither the approach nor the fade advances.
        if (GameController._instance.IsPaused) return;

		if(approaching) {
			speed += acceleration * Time.deltaTime;
			float timeDistance = speed * Time.deltaTime;
            Vector3 offset = player.transform.position - transform.position;
            // An end star takes this branch on each update while approaching, so it never moves
            // and only counts time.
            if (isEndStar || offset.magnitude <= player.radius + timeDistance)
            {
                approached += Time.deltaTime;
                // approached grows only inside this branch, so an end star activates once more
                // than 2 s have passed since its trigger.
                if (!isEndStar || approached > 2)
                {
                    controller.RecordBeforeActivation(gameObject);
                    controller.ActivatePiece(this);

                    if (!isEndStar)
                    {
                        gameObject.SetActive(false);
                    }
                    approaching = false;
                    if (ChimePrefab != null)
                    {
                        Instantiate(ChimePrefab);
                    }
                }
            }
            else
            {
                offset.Normalize();
                transform.position += (timeDistance * offset);
            }
		}

		if(SecretCover != null) {
			bool dirty = false;
			if(currentAlpha < targetAlpha) {
				// Fades at changeSpeed alpha per second, clamped so it never passes the target.
				currentAlpha = Mathf.Min(targetAlpha, currentAlpha + changeSpeed * Time.deltaTime);
				dirty = true;
			} else if(currentAlpha > targetAlpha) {
				currentAlpha = Mathf.Max(targetAlpha, currentAlpha - changeSpeed * Time.deltaTime);
				dirty = true;
			}
			if(dirty) {
				foreach(var sr in renderers) {
					var c = sr.color;
					sr.color = new Color(c.r,c.g,c.b,currentAlpha);
				}
			}
		}
	}

    float approached = 0;

	private void OnSecretReveal(bool reveal)
	{
		targetAlpha = reveal ? 1 : 0;
	}

	void OnTriggerEnter2D(Collider2D other) {
		// Only circle colliders count, and the one that enters becomes the chase target.
		if(!(other is CircleCollider2D)) {
			return;
		}
		// Ignored while already approaching, so undo state and GotPiece are recorded once per
		// pickup.
		if(!approaching) {
			controller.RecordBeforePositionChange(gameObject);
			controller.GotPiece(this);
			player = (CircleCollider2D)other;
			approaching = true;
			speed = 0;
			approached = 0;
            if (isEndStar)
            {
                FindObjectOfType<DemoGameController>().StopBall();
                if (EndPieceDarkness != null)
                {
                    EndPieceDarkness.enableEmission = false;
                    var particles = new ParticleSystem.Particle[EndPieceDarkness.particleCount];
                    EndPieceDarkness.GetParticles(particles);
                    for (int i = 0; i < particles.Length; ++i)
                    {
                        var particle = particles[i];
                        // Speeds up the particles already alive; emission is off, so no new
                        // darkness appears.
                        particle.velocity *= 10;
                        particles[i] = particle;
                    }
                    EndPieceDarkness.SetParticles(particles, particles.Length);
                }
            }
		}
	}
}
