// Replaces the SuperSocket.SocketBase part of the NuGet package SuperSocket.WebSocket (not served here):
// the configuration, enums and handler delegates that frmProvider uses.
namespace SuperSocket.SocketBase
{
    public delegate void SessionHandler<TAppSession>(TAppSession session);

    public delegate void SessionHandler<TAppSession, TParam>(TAppSession session, TParam value);

    public enum SocketMode
    {
        Tcp
    }

    public enum CloseReason
    {
        ClientClosing,
        SocketError
    }
}

namespace SuperSocket.SocketBase.Config
{
    public class RootConfig
    {
    }

    public class ServerConfig
    {
        public int Port { get; set; }
        public string Ip { get; set; }
        public int MaxConnectionNumber { get; set; } = 100;
        public SocketMode Mode { get; set; }
        public string Name { get; set; }
        // websocket-sharp はメッセージを丸ごと読むので、この長さで切られることはない
        public int MaxRequestLength { get; set; }
    }
}

// frmProvider の using が名前を挙げるだけで、中身は呼ばれない
namespace SuperSocket.SocketBase.Logging
{
    internal class Unused
    {
    }
}

namespace SuperSocket.SocketBase.Protocol
{
    internal class Unused
    {
    }
}
