/*
 * Hosts the online room over UDP. GameServerStart is a coroutine that binds a socket, makes a room
 * seed, and then drains incoming datagrams once per frame, passing each one to GameServerReceive.
 * Peers are kept in PlayerP2PNet.instance.clients, keyed by the text of their endpoint, and
 * GameServerSend parses that text to reply. GameServerStop closes the socket, which ends the
 * coroutine, and returns to offline mode.
 */
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

/// <summary>
/// The online room: a UDP server on this phone. Peers send "join [NAME]", "score N" and "over N";
/// a join is answered "joined ID SEED", and the first one starts the online round on the room's seed.
/// </summary>
public class LuckyP2PNet : MonoBehaviour
{
    public static LuckyP2PNet instance;

    //0 公开房间, 1 私人对局
    public int gameMatchType = 0;
    public string listenAddress = "127.0.0.1";
    //0 表示任意空闲端口
    public int listenPort = 0;
    public int listenPortBound { get; private set; }
    public string roomSeeds = string.Empty;

    UdpClient roomUdp;

    void Awake()
    {
        instance = this;
    }

    public IEnumerator GameServerStart()
    {
        GameServerClose();
        // Port 0 lets the system choose a free port; the bound port is read back so peers can be
        // pointed at it.
        UdpClient tmpUdp = roomUdp = new UdpClient(new IPEndPoint(IPAddress.Parse(listenAddress), listenPort));
        listenPortBound = ((IPEndPoint)tmpUdp.Client.LocalEndPoint).Port;
        // Example: port 50000 and a draw of 1234 give room50000-1234; the draw is 0..999999.
        roomSeeds = string.Format("room{0}-{1}", listenPortBound, Random.Range(0, 1000000));
        PlayerP2PNet.instance.clients.Clear();

        // Checked after every yield: once GameServerClose or a new start replaces roomUdp, this
        // loop stops before touching the old socket again.
        while (roomUdp == tmpUdp)
        {
            while (tmpUdp.Available > 0)
            {
                IPEndPoint tmpFrom = null;
                string[] tmpMsg = Encoding.UTF8.GetString(tmpUdp.Receive(ref tmpFrom)).Split(' ');
                GameServerReceive(tmpFrom.ToString(), tmpMsg);
            }
            yield return null;
        }
    }

    void GameServerReceive(string mFrom, string[] mMsg)
    {
        var tmpClients = PlayerP2PNet.instance.clients;
        PlayerP2PNetGameClientInfo tmpClient = tmpClients.Find(c => c.clientIp == mFrom);
        if (mMsg[0] == "join")
        {
            if (tmpClient == null)
            {
                // Ids start at 1 and follow join order, because GameGetPlayers puts the local
                // player first as client 0. A repeated join from the same endpoint only gets its
                // reply again.
                tmpClient = new PlayerP2PNetGameClientInfo { clientIp = mFrom, clientId = tmpClients.Count + 1, userNameType = 1 };
                if (mMsg.Length > 1)
                {
                    tmpClient.userName = mMsg[1];
                }
                tmpClients.Add(tmpClient);
            }
            GameServerSend(tmpClient, "joined " + tmpClient.clientId.ToString() + " " + roomSeeds);

            // Only a join that arrives while offline starts the round, on the room seed; later
            // joins reach a round that is already running.
            if (PlayerController.instance.gameMode == 0)
            {
                PlayerController.instance.gameMode = 1;
                PlayerController.instance.levelSeeds = roomSeeds;
                PlayerP2PNet.gameStatus = 1;
                PlayerController.instance.GameStart();
            }
        }
        else if (tmpClient == null || mMsg.Length < 2)
        {
            // Any other message from an unknown endpoint, or one without a value, is dropped
            // without touching activeTime.
            return;
        }
        else if (mMsg[0] == "score" || mMsg[0] == "over")
        {
            tmpClient.score = int.Parse(mMsg[1]);
            // "over" marks the peer finished (status 1); "score" sets it back to 0.
            tmpClient.status = mMsg[0] == "over" ? 1 : 0;
        }
        tmpClient.activeTime = (int)Time.time;
    }

    public void GameServerSend(PlayerP2PNetGameClientInfo mClient, string mMsg)
    {
        byte[] tmpData = Encoding.UTF8.GetBytes(mMsg);
        roomUdp.Send(tmpData, tmpData.Length, IPEndPoint.Parse(mClient.clientIp));
    }

    void GameServerClose()
    {
        if (roomUdp != null)
        {
            roomUdp.Close();
            roomUdp = null;
        }
    }

    //离开房间
    public void GameServerStop()
    {
        GameServerClose();
        PlayerController.instance.gameMode = 0;
        PlayerP2PNet.gameStatus = 0;
        MainController.instance.GamePrepare(0);
    }
}
