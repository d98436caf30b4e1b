/*
 * Runs the local side of an online round every frame. While the round is live, it sends the
 * player's score to every peer when the score changes and works out whether the player leads all
 * of them by the margin. In any online mode, it lists every score on the score page. GameOver ends
 * the round and sends the final score, and in private matches it adds to totals kept in
 * PlayerPrefs. StartAddUserName rebuilds the rank page, sorted by score.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Honeti;

/// <summary>
/// The online round: the player's score sent to the peers, every score on page 11, the offset rule
/// for the result, the private game totals and the rank page.
/// </summary>
public class PlayerP2PNet : MonoBehaviour
{
    public static PlayerP2PNet instance;
    public static int gameStatus = 0;

    //1: 分数领先所有对手至少 scoreMaxOffset + 1
    public int gameOverType = 0;
    public int scoreMaxOffset = 99;
    public int privateGameTotal = 0;
    public int privateGameWinTotal = 0;
    public List<PlayerP2PNetGameClientInfo> clients = new List<PlayerP2PNetGameClientInfo>();

    public Text scorePanelText;
    public GameObject rankParent;
    public Text rankRowPrefab;

    /// <summary>
    /// The last score sent; a change from it triggers the next send.
    /// </summary>
    int scoreSent = -1;
    List<GameObject> rankRows = new List<GameObject>();

    void Awake()
    {
        instance = this;
        privateGameTotal = PlayerPrefs.GetInt("PrivateGameTotal", 0);
        privateGameWinTotal = PlayerPrefs.GetInt("PrivateGameWinTotal", 0);
    }

    void Update()
    {
        if (PlayerController.instance.gameMode == 0)
        {
            return;
        }
        int tmpScore = ScoreManager.instance.Score;
        if (gameStatus == 1)
        {
            if (tmpScore != scoreSent)
            {
                GameSendAll("score " + tmpScore.ToString());
            }
            // With the default margin of 99, the player needs a lead of at least 100 over each
            // peer: 250 against 140 and 150 gives 1, while 249 gives 0. With no peers, All is
            // true, so the result is 1.
            gameOverType = clients.All(c => tmpScore - c.score >= scoreMaxOffset + 1) ? 1 : 0;
        }

        string tmpText = GameGetPlayers().Aggregate(string.Empty, (s, c) => s + c.GetUserName() + " " + c.score.ToString() + "\n");
        if (gameStatus == 0)
        {
            // gameOverType is recomputed only while the round is live, so the verdict shown here
            // comes from the last live frame.
            tmpText += I18N.instance.getValue(gameOverType == 1 ? "^success" : "^game_over");
        }
        scorePanelText.text = tmpText;
    }

    void GameSendAll(string mMsg)
    {
        // Recording the score before sending keeps Update from resending the same value on the
        // next frame.
        scoreSent = ScoreManager.instance.Score;
        foreach (var tmpClient in clients)
        {
            LuckyP2PNet.instance.GameServerSend(tmpClient, mMsg);
        }
    }

    // The player first, as client 0, then the peers.
    List<PlayerP2PNetGameClientInfo> GameGetPlayers()
    {
        var tmpPlayers = new List<PlayerP2PNetGameClientInfo> { new PlayerP2PNetGameClientInfo { score = ScoreManager.instance.Score } };
        tmpPlayers.AddRange(clients);
        return tmpPlayers;
    }

    public void GameOver()
    {
        gameStatus = 0;
        GameSendAll("over " + ScoreManager.instance.Score.ToString());
        // Only private matches (gameMatchType 1) count toward the saved totals, which Awake loads
        // back.
        if (LuckyP2PNet.instance.gameMatchType == 1)
        {
            privateGameTotal++;
            if (gameOverType == 1)
            {
                privateGameWinTotal++;
            }
            PlayerPrefs.SetInt("PrivateGameTotal", privateGameTotal);
            PlayerPrefs.SetInt("PrivateGameWinTotal", privateGameWinTotal);
            PlayerPrefs.Save();
        }
    }

    //排名页: 分数高的在前
    public void StartAddUserName()
    {
        foreach (var tmpRow in rankRows)
        {
            Destroy(tmpRow);
        }
        rankRows.Clear();

        // OrderByDescending is stable, so on equal scores the local player stays ahead of peers,
        // and peers keep their join order.
        var tmpPlayers = GameGetPlayers().OrderByDescending(c => c.score).ToList();
        for (int i = 0; i < tmpPlayers.Count; i++)
        {
            Text tmpRow = Instantiate(rankRowPrefab);
            tmpRow.transform.SetParent(rankParent.transform, false);
            // Rows stack downward 100 units apart: the first at y 400, the third at 200.
            tmpRow.transform.localPosition = new Vector3(0, 400 - i * 100);
            tmpRow.text = string.Format("{0}. {1} {2}", i + 1, tmpPlayers[i].GetUserName(), tmpPlayers[i].score);
            rankRows.Add(tmpRow.gameObject);
        }
    }
}
