/*
 * Builds paged panels of animated stick figures through a LuckyPanelMaker. Start registers
 * GameDrawPanel as the per-page callback, sets 93 items and calls MakeMe. Each page call fills its
 * first panel with three rows, one loaded resource per row, and one copy per column under a
 * different animator controller.
 */
using UnityEngine;

public class AppleStickerController : MonoBehaviour {

    public RuntimeAnimatorController[] stickActions;
    public GameObject stickPrefab;
    public LuckyPanelMaker stickPanelMaker;

    // Use this for initialization
    void Start() {
        // The callback is assigned before MakeMe so it is already in place when MakeMe runs.
        stickPanelMaker.DrawPanelsOneAt = GameDrawPanel;
        stickPanelMaker.itemTotal = 93;

        stickPanelMaker.MakeMe();        
    }

    void GameDrawPanel(int mPageId, GameObject[] mPanels) {
        //抽奖
        GameObject targetPanel = mPanels[0];

        // Each page covers three resources, so page 2 loads Hamsto06, Hamsto07 and Hamsto08.
        int tmpFirstId = mPageId * 3;
        float[] tPosX = { -300 , 0 , 300};
        float tmpY = stickPanelMaker.areaPanelHeight - 150;

        for (int i = 0; i < 3; i++) {
            var tmpObj = Resources.Load<GameObject>(@"Stick/Hamsto" + (tmpFirstId + i).ToString("D2"));

            for (int y = 0; y < 3; y++) {
                //依序載入棒棒
                var tmpStick = Instantiate(stickPrefab);
                tmpStick.transform.SetParent(targetPanel.transform,false);
                tmpStick.transform.localPosition = new Vector3(tPosX[y] , tmpY);

                var tmpObj2 = Instantiate(tmpObj);
                tmpObj2.transform.SetParent(tmpStick.transform,false);
                tmpObj2.GetComponent<Animator>().runtimeAnimatorController = stickActions[y];
            }
            // Rows start 150 below the panel height and step down by 333.
            tmpY -= 333;
        }
    }

    // Update is called once per frame
    void Update() {
    }
}
