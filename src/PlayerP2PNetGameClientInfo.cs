/*
 * Holds one client's state in a peer-to-peer game room and builds its display name from the stored
 * name, name type and client id.
 */
using UnityEngine;

// P2P 对战房客户端信息
public class PlayerP2PNetGameClientInfo
{
    public string clientIp = string.Empty;
    public int clientId;
    public int userNameType;
    public string userName = "#";
    public int activeTime = 0;
    public int status = 0;
    public GameObject stickObject = null;
    public int score = 0;
    public int lastPosId;
    public float lastPosTime = 0.0f;

    public string GetUserName()
    {
        if (this.userName == string.Empty || this.userName == "#")
        {
            // An empty or "#" name gets a guest label with a two-digit id, so clientId 7 gives
            // "#Guest 07".
            return string.Format("#Guest {0:D2}", this.clientId);
        }
        else if (this.userNameType == 1)
        {
            return this.userName;
        }
        else
        {
            // Any name type other than 1 is shown with a '#' prefix, so "Bob" becomes "#Bob".
            return '#' + this.userName;
        }
    }
}
