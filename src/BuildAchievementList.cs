/*
 * Builds a scrollable list of achievement entries once at start, pairing each achievement
 * definition with the saved record of the same name and stacking one instantiated prefab per pair
 * downward. Definitions without a saved record are skipped, and the accumulated offset becomes the
 * content height. Pressing Escape closes the menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BuildAchievementList : MonoBehaviour {
    public GameObject AchievementPrefab;
    public RectTransform ContentParent;

    void Start()
    {
        int spacer = 0;
		// Indexes saved achievements by name for the lookup below; duplicate names make
		// ToDictionary throw.
		var achievementsByName = GameController.GlobalData.SaveDataCached.Achievements.ToDictionary(a => a.name);
        
        foreach(var achKv in AchievementManager.Achievements.OrderBy(k => k.Value.OrderInList, IntComparer.Instance)) {
            SaveData.Achievement localAchv;
            if(achievementsByName.TryGetValue(achKv.Key, out localAchv)) {
                // OrderInList 3 gives the name achv03.
                string elementName = string.Format("achv{0:00}", achKv.Value.OrderInList);
                Debug.LogFormat("Adding element {0} for achievement {1} at {2}", elementName, achKv.Key, spacer);
                
                var achvEntry = GameObject.Instantiate(AchievementPrefab);
                
                // initialize the object
                achvEntry.GetComponent<AchievementEntry>().Initialize(achKv.Value, localAchv);
                var achvRect = achvEntry.GetComponent<RectTransform>();
                achvRect.name = elementName;
                // Passing false keeps the prefab's local layout instead of its world position.
                achvRect.SetParent(ContentParent, false);
                
                // move to position
                achvRect.anchoredPosition = new Vector2(0, -spacer);
                
                // move spacer down to next space with 24 px padding
                spacer += Mathf.CeilToInt(achvRect.rect.height) + 24;
            }
        }
        
        var contentSizeDelta = ContentParent.sizeDelta;
        // Height is the sum of each rounded-up entry height plus 24; two entries 80.4 px high give
        // 81+24+81+24 = 210, trailing padding included.
        contentSizeDelta.y = spacer;
        ContentParent.sizeDelta = contentSizeDelta;
        
        // scroll to top
        GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1f;
    }

    public void Update() {
        if(Input.GetKeyDown(KeyCode.Escape)) {
            GameController._instance.PopMenu();
        }
    }
    
    sealed class IntComparer : IComparer<int> {
        IntComparer() { }
        
        public static readonly IntComparer Instance = new IntComparer();
        
        public int Compare(int x, int y)
        {
            return Math.Sign(x - y);
        }
    }
}
