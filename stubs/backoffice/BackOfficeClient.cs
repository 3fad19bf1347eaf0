// ショップの管理画面（バックオフィス）の代役: PrintInvoice の WebSocket プロトコルの相手側を演じるクライアント。
// 本物の管理画面は手に入らないため、テスト用鍵ペアの秘密鍵（private_key.pem）で共通鍵を受け取り、
// 命令を AES で暗号化して送り、暗号化された返信を復号して受け取る。
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.OpenSsl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BackOffice
{
    public class Reply
    {
        public string command { get; set; }
        public string message { get; set; }
    }

    public class BackOfficeClient : IDisposable
    {
        // 送る権限はトライアル（plan_key "free"）。有料の権限はテスト自身の呼び出しでのみ差し替える
        public object authority = new { user_code = "trial", user_name = "trial", plan_key = "free", is_trial = true };

        private readonly ClientWebSocket _ws = new ClientWebSocket();
        private readonly List<Reply> _replies = new List<Reply>();
        private byte[] _aes_key;
        private byte[] _aes_iv;

        public void Connect(string url, TimeSpan timeout)
        {
            // 呼び出し元の同期コンテキストに戻らないよう、スレッドプールで待つ
            Task.Run(() => _ws.ConnectAsync(new Uri(url), CancellationToken.None)).Wait(timeout);
            new Thread(receive_loop) { IsBackground = true }.Start();
            var limit = DateTime.Now + timeout;
            lock (_replies)
            {
                while (_aes_key == null)
                {
                    if (!Monitor.Wait(_replies, limit - DateTime.Now > TimeSpan.Zero ? limit - DateTime.Now : TimeSpan.Zero))
                        throw new TimeoutException("共通鍵が届きません");
                }
            }
        }

        public void Send(string command, object data)
        {
            string inner = JsonConvert.SerializeObject(new { authority, command, message = JsonConvert.SerializeObject(data) });
            string outer = JsonConvert.SerializeObject(new { command = "secure_data", message = aes(inner, true) });
            lock (_ws)
            {
                Task.Run(() => _ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(outer)), WebSocketMessageType.Text, true, CancellationToken.None)).Wait();
            }
        }

        // command の返信が届くまで待つ（届いた順に一つずつ取り出す）。時間切れは null
        public Reply WaitReply(string command, TimeSpan timeout)
        {
            return WaitAny(c => c == command, timeout);
        }

        public Reply WaitAny(Func<string, bool> match, TimeSpan timeout)
        {
            var limit = DateTime.Now + timeout;
            lock (_replies)
            {
                while (true)
                {
                    Reply found = _replies.Find(r => match(r.command));
                    if (found != null)
                    {
                        _replies.Remove(found);
                        return found;
                    }
                    var left = limit - DateTime.Now;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(_replies, left))
                        return null;
                }
            }
        }

        private void receive_loop()
        {
            var buf = new byte[1 << 16];
            try
            {
                while (_ws.State == WebSocketState.Open)
                {
                    var ms = new MemoryStream();
                    WebSocketReceiveResult r;
                    do
                    {
                        r = _ws.ReceiveAsync(new ArraySegment<byte>(buf), CancellationToken.None).Result;
                        ms.Write(buf, 0, r.Count);
                    } while (!r.EndOfMessage);
                    if (r.MessageType == WebSocketMessageType.Close)
                        break;
                    on_message(Encoding.UTF8.GetString(ms.ToArray()));
                }
            }
            catch (Exception)
            {
                // 切断
            }
        }

        private void on_message(string text)
        {
            var msg = JObject.Parse(text);
            lock (_replies)
            {
                if ((string)msg["command"] == "session_key")
                {
                    var key = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)msg["message"])));
                    _aes_key = rsa_decrypt(Convert.FromBase64String((string)key["AESKey"]));
                    _aes_iv = Convert.FromBase64String((string)key["IV"]);
                }
                else if ((string)msg["command"] == "secure_data")
                {
                    _replies.Add(JsonConvert.DeserializeObject<Reply>(aes((string)msg["message"], false)));
                }
                Monitor.PulseAll(_replies);
            }
        }

        // RSA-OAEP（ダイジェスト・MGF1 とも SHA-256）で共通鍵を復号
        private static byte[] rsa_decrypt(byte[] data)
        {
            string pem_path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "private_key.pem");
            object key;
            using (var reader = new StreamReader(pem_path))
            {
                key = new PemReader(reader).ReadObject();
            }
            var private_key = key is AsymmetricCipherKeyPair pair ? pair.Private : (AsymmetricKeyParameter)key;
            var oaep = new OaepEncoding(new RsaEngine(), new Sha256Digest(), new Sha256Digest(), null);
            oaep.Init(false, private_key);
            return oaep.ProcessBlock(data, 0, data.Length);
        }

        // AES-256-CBC / PKCS7、本文は Base64
        private string aes(string text, bool encrypt)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = _aes_key;
                aes.IV = _aes_iv;
                if (encrypt)
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
                }
                byte[] cipher = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        public void Dispose()
        {
            try
            {
                Task.Run(() => _ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None)).Wait(2000);
            }
            catch (Exception)
            {
            }
            _ws.Dispose();
        }
    }
}
