/*
 * Plays online rounds against a PeerClient that connects over the loopback address to the port
 * LuckyP2PNet bound, sending join and score lines and reading the lines sent back. The first
 * Online click shows the rules, and only a second one, after OK, opens the room on page 8. Each
 * message is followed by 0.2 s of simulated time, so the game handles it before the next
 * assertion.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class OnlineTests : Play
{
    static PeerClient Peer() => new PeerClient("127.0.0.1", LuckyP2PNet.instance.listenPortBound);

    static void OpenRoom()
    {
        Boot();
        Assert.True(Host.Click("OnlineBtn"));
        Assert.True(Host.Click("OkBtn"));
        Assert.True(Host.Click("OnlineBtn"));
    }

    /// <summary>
    /// A null name leaves the naming to the game, which gives a #Guest name. The score is sent only
    /// after the join has been handled.
    /// </summary>
    static PeerClient Join(string name, int score = 0)
    {
        var peer = Peer();
        peer.Join(name);
        Host.Run(0.2f);
        peer.Score(score);
        Host.Run(0.2f);
        return peer;
    }

    [Fact]
    public void RulesFirstThenTheRoomWhereAJoinStartsARoundOnTheSeed()
    {
        Boot();
        Assert.True(Host.Click("OnlineBtn"));
        Assert.Equal("Finish 100 points ahead of every other player to win.", Shown("Canvas/Msg/Rule/Text"));
        Assert.False(PageShown(8));
        Assert.True(Host.Click("OkBtn"));
        Assert.True(Host.Click("OnlineBtn"));
        Assert.True(PageShown(8));
        Assert.NotEqual(0, LuckyP2PNet.instance.listenPortBound);

        var peer = Join("Ann");
        string seed = LuckyP2PNet.instance.roomSeeds;
        // The peer's first line carries "joined 1" and the room seed, and the local game adopts
        // that seed as its level seeds in gameMode 1.
        Assert.Equal("joined 1 " + seed, peer.Read().First());
        Assert.Equal(1, PlayerController.instance.gameMode);
        Assert.Equal(seed, PlayerController.instance.levelSeeds);
        Assert.Equal(1, PlayerP2PNet.gameStatus);
        Host.Run(5f);
        Assert.Equal(35, PlayerController.instance.stickList.Count);
        Assert.Equal("10", Shown("Canvas/PlayHud/Moves"));
        Assert.Equal(" ", Shown("Canvas/PlayHud/Level"));
        Assert.True(PageShown(11));

        TapStick(0);
        peer.Score(30);
        Host.Run(0.2f);
        int score = ScoreManager.instance.Score;
        Assert.Contains("score " + score, peer.Read());
        // The scoreboard lists the local player as #Guest 00 first, then the peer with its last
        // reported score.
        Assert.Equal("#Guest 00 " + score + "\nAnn 30\n", Shown("Canvas/OnlineScore/Scores"));

        Assert.True(Host.Click("CloseBtn"));
        Assert.Equal(0, PlayerController.instance.gameMode);
        Assert.True(PageShown(1));
    }

    static string Round(int peerScore, int matchType = 0)
    {
        Fresh();
        OpenRoom();
        LuckyP2PNet.instance.gameMatchType = matchType;
        var peer = Join(null, peerScore);
        Host.Run(5f);
        LoseRound();
        Assert.Equal(0, PlayerP2PNet.gameStatus);
        Assert.Contains("over " + ScoreManager.instance.Score, peer.Read());
        Assert.True(PageShown(11));
        return Shown("Canvas/OnlineScore/Scores").Split('\n').Last();
    }

    [Fact]
    public void TheRoundIsWonOnlyByMoreThanTheOffsetOverEveryPeer()
    {
        OpenRoom();
        var peer = Join(null, 0);
        Host.Run(5f);
        TapStick(0);
        int score = ScoreManager.instance.Score;
        // A lead of exactly 100 over the peer sets gameOverType 1, and a lead of 99 leaves it 0: a
        // score of 150 wins against 50 but not against 51.
        peer.Score(score - 100);
        Host.Run(0.2f);
        Assert.Equal(1, PlayerP2PNet.instance.gameOverType);
        peer.Score(score - 99);
        Host.Run(0.2f);
        Assert.Equal(0, PlayerP2PNet.instance.gameOverType);

        // Round returns the last scoreboard line. Match type 1 counts private games and wins,
        // while type 0 counts neither.
        Assert.Equal("Success", Round(-100, 1));
        Assert.Equal(1, PlayerPrefs.GetInt("PrivateGameTotal"));
        Assert.Equal(1, PlayerPrefs.GetInt("PrivateGameWinTotal"));
        Assert.Equal("001", Shown("Canvas/GameOverPanel/Arcade/Record"));
        Assert.Equal("001", Shown("Canvas/GameOverPanel/Arcade/RecordToday"));

        Assert.Equal("Game Over", Round(100000, 1));
        Assert.Equal(1, PlayerPrefs.GetInt("PrivateGameTotal"));
        Assert.Equal(0, PlayerPrefs.GetInt("PrivateGameWinTotal"));

        Assert.Equal("Success", Round(-100));
        Assert.Equal(0, PlayerPrefs.GetInt("PrivateGameTotal"));
    }

    [Fact]
    public void TheRankPageListsEveryPlayerHighestFirst()
    {
        OpenRoom();
        Join("Ann", 30);
        Join(null, 500);
        Assert.True(Host.Click("RankBtn"));
        // Called directly, then one frame builds the rank rows; the second nameless peer is
        // expected as #Guest 02.
        PlayerP2PNet.instance.StartAddUserName();
        Host.Frame();
        var rows = Host.All<UnityEngine.UI.Text>().Where(t => t.name == "RankRow(Clone)").Select(t => t.text);
        Assert.Equal(new[] { "1. #Guest 02 500", "2. Ann 30", "3. #Guest 00 0" }, rows);
    }
}
