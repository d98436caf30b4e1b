/*
 * Cycles an Animator through named states. Each left click advances stickActionId, wrapping to 0,
 * and crossfades to that state with zero duration. The 2 key replays the current state.
 */
using UnityEngine;

public class IconController : MonoBehaviour {

    public GameObject stickObject;
    public string[] stickActions;
    /// <summary>
    /// Starts at -1, meaning no state has been chosen yet, so the 2 key does nothing before the
    /// first click.
    /// </summary>
    int stickActionId = -1;

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update() {
        if (Input.GetMouseButtonDown(0)) {
            stickActionId++;
            if (stickActionId >= stickActions.Length)
                stickActionId = 0;
            Animator tmpAnim = stickObject.GetComponent<Animator>();
            tmpAnim.CrossFade(stickActions[stickActionId], 0);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2) && stickActionId >= 0) {
            Animator tmpAnim = stickObject.GetComponent<Animator>();
            tmpAnim.CrossFade(stickActions[stickActionId], 0);
        }
    }
}
