// Stand-in for another phone running the game in the online room: a small UDP client that joins
// with a name, sends a score or its game over, and reads what the room sent back.
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

public class PeerClient
{
    readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
    readonly IPEndPoint room;

    public PeerClient(string roomAddress, int roomPort)
    {
        room = new IPEndPoint(IPAddress.Parse(roomAddress), roomPort);
    }

    void Send(string message)
    {
        byte[] data = Encoding.UTF8.GetBytes(message);
        udp.Send(data, data.Length, room);
    }

    public void Join(string name) => Send(name == null ? "join" : "join " + name);
    public void Score(int score) => Send("score " + score);
    public void Over(int score) => Send("over " + score);

    public List<string> Read()
    {
        var messages = new List<string>();
        while (udp.Available > 0)
        {
            IPEndPoint from = null;
            messages.Add(Encoding.UTF8.GetString(udp.Receive(ref from)));
        }
        return messages;
    }
}
