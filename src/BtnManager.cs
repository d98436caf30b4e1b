using UnityEngine;
using UnityEngine.UI;
using Honeti;

/// <summary>
/// Buttons that act by id: 21 continue after a rewarded video, 22 continue for coins, 600+i switch
/// to language i.
/// </summary>
public class BtnManager : MonoBehaviour {
    public int btnId = 0;

    void Awake() {
        GetComponent<Button>().onClick.AddListener(BtnClick);
    }

    void BtnClick() {
        if (GlobalGameHelper.btnClicked > 0) {
            return;
        }
        if (btnId == 21) {
            GlobalHelper.AdShowVideo(PlayerController.instance.GameRestart);
        }
        else if (btnId == 22) {
            MainController.instance.AddCoin(-GlobalGameHelper.coinUnit());
            PlayerController.instance.GameRestart();
        }
        else if (btnId >= 600) {
            I18N.instance._gameLang = I18N.instance._availableLangs[btnId - 600];
            MainController.instance.GamePrepare(6);
        }
    }
}
