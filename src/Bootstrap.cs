using UnityEngine;

public class Bootstrap : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		
		// Loads the scene at build index 1; this component only starts the first real scene.
		Application.LoadLevel(1);
	
	}
}
