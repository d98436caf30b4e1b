using UnityEngine;

public class MainSceneController : MonoBehaviour {
    // Use this for initialization
    void Start () {
        // In Unity every Awake runs before any Start, so MainController.instance is set by now.
        MainController.instance.GamePrepare(0);
    }
	
	// Update is called once per frame
	void Update () {
	
	}
}
