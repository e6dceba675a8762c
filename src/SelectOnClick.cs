/*
 * Drives one node on the level-select map. StartPlaying calls InitStars, which reads the cached
 * save record for this node's LevelInfo scene and sets the star colours, the gold glow and the
 * locked or unlocked look. TryTouch hit-tests the pointer against the node's circle collider in
 * screen pixels. DoTouch or Select makes this node LevelManager's selected level.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SelectOnClick : MonoBehaviour {
    public GameObject light;
    public GameObject locked;
    public GameObject darkness;
    public GameObject light2;
    public TextMesh unlockStars;

    void StartPlaying() {
        InitStars();
    }
    
    private void InitStars() {
        int stars = 0;
        int starsGold = 0;
        bool hasGoldStar = false;
        bool savedStars = false;

        var levelInfo = GetComponent<LevelInfo>();
        var saveData = GameController.GlobalData.SaveDataCached;
        SaveData.LevelData levelData;
        // With no cached save or no record, stars stay 0 and savedStars stays false, so three dark
        // stars show.
        if (saveData != null && saveData.GetLevelData(levelInfo.SceneName, out levelData)) {
            stars = levelData.stars;
            starsGold = levelData.starsGold;
            hasGoldStar = levelData.hasGoldStar;
            savedStars = true;
        }

        // Three stars that are all gold swap the three separate stars for the single StarGold
        // object.
        if (stars == 3 && starsGold == 3) {
            Star1.SetActive(false);
            Star2.SetActive(false);
            Star3.SetActive(false);
            StarGold.SetActive(true);
        } else {
            Star1.SetActive(true);
            Star2.SetActive(true);
            Star3.SetActive(true);
            StarGold.SetActive(false);
            // For example, stars 2 and starsGold 1 colour the stars Golden, White and Dark.
            Star1.GetComponentInChildren<SpriteRenderer>().color = stars >= 1
														    	 ? starsGold >= 1 ? Golden : White
                                                                 : Dark;
            Star2.GetComponentInChildren<SpriteRenderer>().color = stars >= 2
                                                                 ? starsGold >= 2 ? Golden : White
                                                                 : Dark;
            Star3.GetComponentInChildren<SpriteRenderer>().color = stars >= 3
                                                                 ? starsGold >= 3 ? Golden : White
                                                                 : Dark;
        }
        
        // The gold glow comes from the hasGoldStar flag, independent of the star counts above.
        if (hasGoldStar) {
            WhiteLight.color = ParticleGolden;
            WhiteParticles.startColor = ParticleGolden;
        }


        // Unlocked once the total star count reaches UnlockStars; darkness then stays only on
        // levels with no saved record. Locked nodes show the requirement, e.g. "x 12".
        if (GameController.GlobalData.TotalStars >= levelInfo.UnlockStars) {
            light.SetActive(true);
            light2.SetActive(true);
            locked.SetActive(false);
            darkness.SetActive(!savedStars);
        } else {
            light.SetActive(false);
            light2.SetActive(false);
            locked.SetActive(true);
            darkness.SetActive(true);
            unlockStars.text = string.Format("x {0}", levelInfo.UnlockStars);
        }
    }

    public Color Dark;
    public Color White;
    public Color Golden;

    public Color ParticleGolden;

    public GameObject Star1;
    public GameObject Star2;
    public GameObject Star3;
    public GameObject StarGold;

    public ParticleSystem WhiteParticles;
    public SpriteRenderer WhiteLight;

    public bool TryTouch(BaseEventData data, out float dist) {
        var circleCollider = GetComponent<CircleCollider2D>();
        var mousePos2D = (Vector2)Input.mousePosition;
        var pixelPosition = (Vector2)Camera.main.WorldToScreenPoint(transform.position);
        // The pixel radius comes from projecting the centre and a point one scaled radius to its
        // right, using only the x scale.
        var radiusPixelPosition = (Vector2)Camera.main.WorldToScreenPoint(transform.position + new Vector3(circleCollider.radius * transform.lossyScale.x, 0, 0));

        float radiusPixels = (radiusPixelPosition - pixelPosition).magnitude;
                
        var diff = pixelPosition - mousePos2D;
        var distance = diff.magnitude;
        // The pixel distance is returned even on a miss, so callers can compare candidates.
        dist = distance;

        // The hit radius grows with DPI: 96 or below keeps 1x and 300 or above gives 2x, e.g. 198
        // dpi gives 1.5x. A Screen.dpi of 0 clamps to 1x.
        var multiplier = 1f + Mathf.Clamp01((Screen.dpi - 96) / (300f - 96));
        return distance <= radiusPixels * multiplier;
    }

    public void DoTouch() {
        Select();
    }

    public void Select() {
        LevelManager._instance.SelectedLevel = GetComponent<LevelInfo>();
    }
}
