/*
 * On Start, sets _FogColor to this camera's background colour on each distinct shared material of
 * the scene's renderers. It also sets _LightInfo to lightSource when that is assigned.
 */
using UnityEngine;
using System.Linq;

public class OutputMode : MonoBehaviour {

	public Texture lightSource;

	// Use this for initialization
	void Start () {
		Camera cam = GetComponent<Camera>();
        var existingMaterials = new System.Collections.Generic.HashSet<Material>();
        foreach (var mat in FindObjectsOfType<Renderer>().SelectMany(r => r.sharedMaterials))
        {
            // The set ensures a material shared by several renderers is updated once.
            if (!existingMaterials.Contains(mat))
            {
                existingMaterials.Add(mat);
			    if(lightSource != null) {
				    mat.SetTexture("_LightInfo", lightSource);
			    }
			    mat.SetColor("_FogColor", cam.backgroundColor);
            }
		}
	}
}
