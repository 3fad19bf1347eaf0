// Replaces WebSocketServer and WebSocketSession of the NuGet package SuperSocket.WebSocket (not served here).
// The RFC 6455 work is done by WebSocketSharp-netstandard; events are raised on its socket threads.
using System;
using System.Net;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace SuperSocket.WebSocket
{
    public class WebSocketServer
    {
        private WebSocketSharp.Server.WebSocketServer server;
        private ServerConfig config;

        public event SessionHandler<WebSocketSession> NewSessionConnected;
        public event SessionHandler<WebSocketSession, string> NewMessageReceived;
        public event SessionHandler<WebSocketSession, CloseReason> SessionClosed;

        public bool Setup(RootConfig rootConfig, ServerConfig config)
        {
            this.config = config;
            var ip = string.IsNullOrEmpty(config.Ip) || config.Ip == "Any" ? IPAddress.Any : IPAddress.Parse(config.Ip);
            server = new WebSocketSharp.Server.WebSocketServer(ip, config.Port);
            // 無通信のセッションを切らない (KeepClean の ping に即答しないクライアントも残す)
            server.KeepClean = false;
            server.AddWebSocketService<Connection>("/", connection =>
            {
                connection.owner = this;
                // permessage-deflate を受けない (websocket-sharp の圧縮送信はブラウザに空のメッセージとして届く)
                connection.IgnoreExtensions = true;
            });
            return true;
        }

        // SuperSocket と同じく、待ち受けられないときは例外でなく false を返す (ポートが使用中など)
        public bool Start()
        {
            try
            {
                server.Start();
            }
            catch (InvalidOperationException ex)
            {
                server.Log.Error(ex.Message + " " + ex.InnerException?.Message);
                return false;
            }
            return server.IsListening;
        }

        private class Connection : WebSocketBehavior
        {
            internal WebSocketServer owner;
            private WebSocketSession session;

            protected override void OnOpen()
            {
                if (Sessions.Count > owner.config.MaxConnectionNumber)
                {
                    Context.WebSocket.Close(CloseStatusCode.Away);
                    return;
                }
                session = new WebSocketSession(ID, Send);
                owner.NewSessionConnected?.Invoke(session);
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                // Binary messages are dropped here, since this class has no counterpart of
                // SuperSocket's NewDataReceived event for them.
                if (session != null && e.IsText)
                {
                    owner.NewMessageReceived?.Invoke(session, e.Data);
                }
            }

            protected override void OnClose(CloseEventArgs e)
            {
                if (session != null)
                {
                    // Only two reasons are reported: a clean close handshake gives ClientClosing
                    // and any other close gives SocketError, whereas SuperSocket also
                    // distinguishes reasons such as a server-side close or a timeout.
                    owner.SessionClosed?.Invoke(session, e.WasClean ? CloseReason.ClientClosing : CloseReason.SocketError);
                }
            }
        }
    }

    public class WebSocketSession
    {
        private readonly Action<string> send;

        internal WebSocketSession(string id, Action<string> send)
        {
            SessionID = id;
            this.send = send;
        }

        public string SessionID { get; }

        public void Send(string message)
        {
            send(message);
        }
    }
}
