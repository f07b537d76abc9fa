/*
 * On start, applies the configured sorting layer name and order to the particle system's renderer
 * and to this object's renderer, whichever exist.
 */
using UnityEngine;

public class SetParticleSortingLayer : MonoBehaviour {
	
	public string sortingLayerName;
	public int layer;
	
	void Start () {
		if (particleSystem != null){
			particleSystem.renderer.sortingLayerName = sortingLayerName;
			particleSystem.renderer.sortingOrder = layer;
		}
		
		if(renderer != null) {
			renderer.sortingLayerName = sortingLayerName;
			renderer.sortingOrder = layer;
		}
	}
}
