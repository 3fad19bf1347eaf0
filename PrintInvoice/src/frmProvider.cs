/*
 * Runs a WebSocket server on the loopback address that takes encrypted print and cancel requests
 * from a client, hands each item to a printing form for its delivery type, and sends completion or
 * error results back over the same session. When a session connects, a new AES-256 key and IV are
 * made for it, the key is wrapped with RSA-OAEP using a public key stored as a resource, and both
 * are sent as a plain "session_key" message. After that, both directions carry JSON wrapped in a
 * "secure_data" envelope that is encrypted with that session's key, which session_keys holds from
 * connect until close. Incoming messages are moved onto the UI thread, decrypted and routed by
 * proc_message. proc_message creates the static worker forms only when first needed and reuses
 * them, and the callbacks of those forms call the notify_ methods. Startup also upgrades saved
 * settings, checks for application updates through Velopack, and opens the setup wizard on first
 * launch.
 */
using Common;
using Newtonsoft.Json;
using NuGet.Versioning;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using PrintInvoice.Properties;
using Sagawa3Wb;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase.Logging;
using SuperSocket.SocketBase.Protocol;
using SuperSocket.WebSocket;
using CloseReason = SuperSocket.SocketBase.CloseReason;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Velopack;
using Velopack.Sources;
using Wizard;
using YamatoB2Wb;

namespace PrintInvoice
{
    public partial class frmProvider : Form
    {
        /// <summary>
        /// The one running instance. The static server event handlers reach the log, the session
        /// table and the notify_ methods only through this field, so frmProvider_Load assigns it
        /// before setup_server starts accepting connections.
        /// </summary>
        public static frmProvider frm;
        /// <summary>
        /// proc_message creates each worker form on the first matching request and reuses it until
        /// it is disposed. Printer and login settings are copied into a form only when it is
        /// created, so a settings change reaches an existing form only after that form is disposed
        /// and rebuilt.
        /// </summary>
        public static FrmSagawa3Wb frm_sagawa3;
        public static FrmSagawa3CancelWb frm_sagawa3_cancel;
        public static FrmYamatoB2Wb frm_yamato;
        public static PrintPickingList.FrmPrintPickingList frm_pickinglist;

        /// <summary>
        /// Assigned by setup_server through its ref parameter.
        /// </summary>
        private WebSocketServer server;
        /// <summary>
        /// Holds every log line since startup. add_log joins the whole list into txtLog on each
        /// call, so the box always shows the full history.
        /// </summary>
        public List<string> log_ary = new List<string>();
        /// <summary>
        /// Keyed by the SuperSocket SessionID. Entries are added on connect and removed on close,
        /// both under a lock on this dictionary, because those events arrive on socket threads
        /// rather than the UI thread.
        /// </summary>
        public Dictionary<string, WebSocketSession> session_ary = new Dictionary<string, WebSocketSession>();

        /// <summary>
        /// The release feed root shared by the version display in frmProvider_Load, the startup
        /// update check and the manual update button.
        /// </summary>
        private const string update_url = @"https://updates.example/auto_update/print_invoice";

        public frmProvider()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false in three cases: the app was not installed through the installer, the feed
        /// has no newer release, or the user declines. Otherwise it downloads the release and calls
        /// ApplyUpdatesAndRestart to restart into the new version. frmProvider_Load uses a true
        /// result to skip the first-run wizard.
        /// </summary>
        async Task<bool> CheckForUpdatesAsync()
        {
            var mgr = new UpdateManager(update_url);
            if (!mgr.IsInstalled) return false; // インストーラーで入れていない環境では更新を確認しない

            // check for new version
            var newVersion = await mgr.CheckForUpdatesAsync();
            // A null result means the feed has nothing newer than the installed version.
            if (newVersion == null)
            {
                return false;
            }

            // ask user if they want to update
            var result = MessageBox.Show($"新しいバージョン {newVersion.TargetFullRelease.Version} が利用可能です。\n更新しますか？", "送り状印刷 アップデート確認", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            // Answering No leaves the current version running, and frmProvider_Load then goes on
            // to its wizard check.
            if (result != DialogResult.Yes)
            {
                return false;
            }


            // download new version
            await mgr.DownloadUpdatesAsync(newVersion);

            // install new version and restart app
            mgr.ApplyUpdatesAndRestart(newVersion);

            return true;
        }

        /// <summary>
        /// Every notify_ method has the same two-layer shape. The item is serialized into the
        /// message field of an inner MessageData whose command string the client matches on, that
        /// inner JSON is encrypted by send_ecrypt_message, and the result is logged. The session
        /// passed in is the one stored on the item when it was queued, so the reply goes back to
        /// the client that asked.
        /// </summary>
        private void notify_sagawa_invoice_print_completed(WebSocketSession sess, InvoiceData invoice_data)
        {
            //ここに印刷完了時の処理

            MessageData msg = new MessageData();
            msg.command = "print_sagawa_invoice_completed";
            msg.message = JsonConvert.SerializeObject(invoice_data);
            string send_str_src = JsonConvert.SerializeObject(msg);

            // aes_encrypt_for_session throws if this session no longer has a key, for example when
            // the client disconnected while the job was printing. The exception then reaches the
            // form callback that called this method.
            send_ecrypt_message(sess, send_str_src);


            add_log("佐川送り状印刷完了送信 " + msg.message);
        }
        /// <summary>
        /// The error counterpart sent from frm_sagawa3.PrintError. It carries the same serialized
        /// item, so the client can match the failure to the item by its fields.
        /// </summary>
        private void notify_sagawa_invoice_print_error(WebSocketSession sess, InvoiceData invoice_data)
        {
            MessageData msg = new MessageData();
            msg.command = "print_sagawa_invoice_error";
            msg.message = JsonConvert.SerializeObject(invoice_data);
            string send_str_src = JsonConvert.SerializeObject(msg);

            send_ecrypt_message(sess, send_str_src);


            add_log("佐川送り状印刷エラー送信 " + msg.message);
        }

        /// <summary>
        /// Sent from frm_sagawa3_cancel.PrintComplete once a cancel request for an item has
        /// finished.
        /// </summary>
        private void notify_sagawa_invoice_cancel_completed(WebSocketSession sess, InvoiceData invoice_data)
        {
            MessageData msg = new MessageData();
            msg.command = "cancel_sagawa_invoice_completed";
            msg.message = JsonConvert.SerializeObject(invoice_data);
            string send_str_src = JsonConvert.SerializeObject(msg);

            send_ecrypt_message(sess, send_str_src);


            add_log("佐川送り状キャンセル完了送信 " + msg.message);
        }
        /// <summary>
        /// Sent from frm_sagawa3_cancel.PrintError when a cancel request fails.
        /// </summary>
        private void notify_sagawa_invoice_cancel_error(WebSocketSession sess, InvoiceData invoice_data)
        {
            MessageData msg = new MessageData();
            msg.command = "cancel_sagawa_invoice_error";
            msg.message = JsonConvert.SerializeObject(invoice_data);
            string send_str_src = JsonConvert.SerializeObject(msg);

            send_ecrypt_message(sess, send_str_src);


            add_log("佐川送り状キャンセルエラー送信 " + msg.message);
        }

        /// <summary>
        /// Called from frm_pickinglist.PrintComplete with the PickingListData that was queued by
        /// the "print_pickinglist" case.
        /// </summary>
        private void notify_print_pickinglist_completed(WebSocketSession sess, PickingListData pickinglist_data)
        {
            //ここに印刷完了時の処理

            MessageData msg = new MessageData();
            msg.command = "print_pickinglist_completed";
            msg.message = JsonConvert.SerializeObject(pickinglist_data);
            string send_str_src = JsonConvert.SerializeObject(msg);

            send_ecrypt_message(sess, send_str_src);


            add_log("ピッキングリスト印刷完了送信 " + msg.message);
        }
        /// <summary>
        /// Called from frm_pickinglist.PrintError. The log line keeps the same text pattern as the
        /// completion notice, with the word エラー in place of 完了.
        /// </summary>
        private void notify_print_pickinglist_error(WebSocketSession sess, PickingListData pickinglist_data)
        {
            MessageData msg = new MessageData();
            msg.command = "print_pickinglist_error";
            msg.message = JsonConvert.SerializeObject(pickinglist_data);
            string send_str_src = JsonConvert.SerializeObject(msg);

            send_ecrypt_message(sess, send_str_src);


            add_log("ピッキングリスト印刷エラー送信 " + msg.message);
        }


        /// <summary>
        /// setup_yamato_frm picks this notice when the item's delivery_method_name contains メール便.
        /// That check comes before the 代金引換 check.
        /// </summary>
        private void notify_yamato_invoice_print_completed(WebSocketSession sess, InvoiceData invoice_data)
        {
            //ここに印刷完了時の処理

            MessageData msg = new MessageData();
            msg.command = "print_yamato_invoice_completed";
            msg.message = JsonConvert.SerializeObject(invoice_data);
            string send_str_src = JsonConvert.SerializeObject(msg);

            send_ecrypt_message(sess, send_str_src);


            add_log("ヤマトネコポス送り状印刷完了送信 " + msg.message);
        }

        /// <summary>
        /// A batch variant: the whole list is serialized as one JSON array into message. The
        /// session is taken from the last item of the list by PrintSaveIssueComplete.
        /// </summary>
        private void notify_yamato_save_invoice_print_completed(WebSocketSession sess, List<InvoiceData> invoice_data_ary)
        {
            //ここに印刷完了時の処理

            MessageData msg = new MessageData();
            msg.command = "print_yamato_save_invoice_ary_completed";
            msg.message = JsonConvert.SerializeObject(invoice_data_ary);
            string send_str_src = JsonConvert.SerializeObject(msg);

            send_ecrypt_message(sess, send_str_src);


            add_log("ヤマトネコポス送り状印刷完了送信 " + msg.message);
        }

        /// <summary>
        /// Sent by the yamato PrintError handlers when delivery_method_name contains メール便.
        /// </summary>
        private void notify_yamato_invoice_print_error(WebSocketSession sess, InvoiceData invoice_data)
        {
            MessageData msg = new MessageData();
            msg.command = "print_yamato_invoice_error";
            msg.message = JsonConvert.SerializeObject(invoice_data);
            string send_str_src = JsonConvert.SerializeObject(msg);

            send_ecrypt_message(sess, send_str_src);


            add_log("ヤマトネコポス送り状印刷エラー送信 " + msg.message);
        }



        /// <summary>
        /// The fallback completion notice for yamato items whose delivery_method_name lacks メール便
        /// and whose payment_method_name lacks 代金引換.
        /// </summary>
        private void notify_yamato_takuhai_invoice_print_completed(WebSocketSession sess, InvoiceData invoice_data)
        {
            //ここに印刷完了時の処理

            MessageData msg = new MessageData();
            msg.command = "print_yamato_takuhai_invoice_completed";
            msg.message = JsonConvert.SerializeObject(invoice_data);
            string send_str_src = JsonConvert.SerializeObject(msg);

            send_ecrypt_message(sess, send_str_src);


            add_log("ヤマト運輸送り状印刷完了送信 " + msg.message);
        }

        /// <summary>
        /// The batch form of the fallback notice. The category is decided from the first item of
        /// the list only.
        /// </summary>
        private void notify_yamato_takuhai_save_invoice_print_completed(WebSocketSession sess, List<InvoiceData> invoice_data_ary)
        {
            //ここに印刷完了時の処理

            MessageData msg = new MessageData();
            msg.command = "print_yamato_takuhai_save_invoice_ary_completed";
            msg.message = JsonConvert.SerializeObject(invoice_data_ary);
            string send_str_src = JsonConvert.SerializeObject(msg);

            send_ecrypt_message(sess, send_str_src);


            add_log("ヤマト運輸送り状印刷完了送信 " + msg.message);
        }

        /// <summary>
        /// The fallback error notice, chosen when neither the メール便 check nor the 代金引換 check
        /// matches.
        /// </summary>
        private void notify_yamato_takuhai_invoice_print_error(WebSocketSession sess, InvoiceData invoice_data)
        {
            MessageData msg = new MessageData();
            msg.command = "print_yamato_takuhai_invoice_error";
            msg.message = JsonConvert.SerializeObject(invoice_data);
            string send_str_src = JsonConvert.SerializeObject(msg);

            send_ecrypt_message(sess, send_str_src);


            add_log("ヤマト運輸送り状印刷エラー送信 " + msg.message);
        }


        /// <summary>
        /// Chosen when payment_method_name contains 代金引換 and delivery_method_name does not contain
        /// メール便.
        /// </summary>
        private void notify_yamato_collect_invoice_print_completed(WebSocketSession sess, InvoiceData invoice_data)
        {
            //ここに印刷完了時の処理

            MessageData msg = new MessageData();
            msg.command = "print_yamato_collect_invoice_completed";
            msg.message = JsonConvert.SerializeObject(invoice_data);
            string send_str_src = JsonConvert.SerializeObject(msg);

            send_ecrypt_message(sess, send_str_src);


            add_log("ヤマトコレクト送り状印刷完了送信 " + msg.message);
        }

        /// <summary>
        /// The batch notice for the 代金引換 category, chosen by looking at the first item of the list.
        /// </summary>
        private void notify_yamato_collect_save_invoice_print_completed(WebSocketSession sess, List<InvoiceData> invoice_data_ary)
        {
            //ここに印刷完了時の処理

            MessageData msg = new MessageData();
            msg.command = "print_yamato_collect_save_invoice_ary_completed";
            msg.message = JsonConvert.SerializeObject(invoice_data_ary);
            string send_str_src = JsonConvert.SerializeObject(msg);

            send_ecrypt_message(sess, send_str_src);


            add_log("ヤマトコレクト送り状印刷完了送信 " + msg.message);
        }

        /// <summary>
        /// The error notice for the 代金引換 category, chosen by the second PrintError handler in
        /// setup_yamato_frm.
        /// </summary>
        private void notify_yamato_collect_invoice_print_error(WebSocketSession sess, InvoiceData invoice_data)
        {
            MessageData msg = new MessageData();
            msg.command = "print_yamato_collect_invoice_error";
            msg.message = JsonConvert.SerializeObject(invoice_data);
            string send_str_src = JsonConvert.SerializeObject(msg);

            send_ecrypt_message(sess, send_str_src);


            add_log("ヤマトコレクト送り状印刷エラー送信 " + msg.message);
        }

        /// <summary>
        /// Encrypts the inner JSON with the session's AES key and puts the base64 cipher text into
        /// a "secure_data" envelope. HandleServerNewMessageReceived accepts only this same
        /// envelope, so both directions use one framing.
        /// </summary>
        private void send_ecrypt_message(WebSocketSession sess, string send_str_src)
        {
            MessageData msg = new MessageData
            {
                command = "secure_data",
                message = aes_encrypt_for_session(sess.SessionID, send_str_src)
            };
            string send_str = JsonConvert.SerializeObject(msg);
            sess.Send(send_str);
        }

        /// <summary>
        /// Writes to txtLog, so it must run on the UI thread; the static socket handlers call it
        /// from inside Invoke. Example: at 14:03:07 the text 接続 becomes "[14:03:07] 接続".
        /// </summary>
        private void add_log(string log)
        {
            log = DateTime.Now.ToString("[HH:mm:ss] ") + log;
            log_ary.Add(log);
            // Rebuilds the whole text from log_ary on every call, joining lines with CRLF so the
            // newest line is at the bottom.
            txtLog.Text = string.Join("\r\n", log_ary.ToArray());
        }

        /// <summary>
        /// Runs in a fixed order: set the title, upgrade settings, set frm, start the server, check
        /// for updates, then run the wizard. Because the handler is async void, the server can
        /// already handle requests while the update prompt is waiting for an answer.
        /// </summary>
        private async void frmProvider_Load(object sender, EventArgs e)
        {
            // バージョン情報出力
            var mgr = new UpdateManager(update_url);
            // CurrentVersion is null when the app runs without a Velopack install, for example
            // from the IDE, so the title then reads Debug.
            string version = mgr.CurrentVersion?.ToString() ?? "Debug";
            this.Text = "送り状自動印刷2 " + version;

            if (!Settings.Default.IsUpgraded)
            {
                //アップグレードして、IsUpgradedプロパティをTrueにする
                //(このままだとアップグレード毎に起動時にまた上書きしてしまうのでこの処理でチェックして上書きしないようにする)
                Settings.Default.Upgrade();
                Settings.Default.IsUpgraded = true;
                Settings.Default.Save();
            }

            // This must come before setup_server, because the session and message handlers
            // dereference frm as soon as a client connects.
            frm = this;

            var serverConfig = new ServerConfig
            {
                Port = 2020,
                Ip = "127.0.0.1",
                MaxConnectionNumber = 100,
                Mode = SocketMode.Tcp,
                Name = "SuperSocket.WebSocket Sample Server",
                MaxRequestLength = 1024 * 1024 * 10,
            };

            setup_server(ref this.server, serverConfig);
            bool is_update = false;

            // The update check is skipped under a debugger, so development runs are never prompted
            // to install a release.
            if (!Debugger.IsAttached)
            {
                try
                {
                    is_update = await CheckForUpdatesAsync();
                }
                catch (Exception ex)
                {
                    // ネットワークがない・更新サーバーに届かないときは、更新せずにこのまま起動する
                    add_log("更新確認エラー: " + ex.Message);
                }
            }
            // The wizard check runs only when no update was applied. If the update check threw,
            // is_update stays false, so a first launch without network access still reaches the
            // wizard.
            if (is_update == false)
            {
                if (Settings.Default.IsWizardExecuted == false)
                {
                    MessageBox.Show("初回起動のため、設定ウィザードを起動します。", "送り状自動印刷2 設定ウィザード確認", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    open_wizard();
                    // The flag is set after the wizard whether the user pressed OK or cancelled,
                    // so the first-run prompt appears only once.
                    Settings.Default.IsWizardExecuted = true;
                    Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Setup must come before Start. The three handlers are attached before Start, so no early
        /// session or message arrives without a handler.
        /// </summary>
        private void setup_server(ref WebSocketServer server, ServerConfig serverConfig)
        {
            var rootConfig = new RootConfig();

            //サーバの実体
            server = new WebSocketServer();
            //サーバの初期化
            server.Setup(rootConfig, serverConfig);

            //各種接続イベント
            server.NewSessionConnected += HandleServerNewSessionConnected;
            server.NewMessageReceived += HandleServerNewMessageReceived;
            server.SessionClosed += HandleServerSessionClosed;

            add_log("サーバー起動");

            //サーバーの起動
            server.Start();
        }

        /// <summary>
        /// Runs on a SuperSocket thread. The session is recorded under a lock, and the key exchange
        /// then runs through Invoke on the UI thread. Invoke is synchronous, so this socket thread
        /// waits until the key message has been sent.
        /// </summary>
        private static void HandleServerNewSessionConnected(WebSocketSession session)
        {
            lock (frm.session_ary)
            {
                frm.session_ary.Add(session.SessionID, session);
            }

            //接続があった場合はログ出力
            frmProvider.frm.Invoke((MethodInvoker)(() =>
            {
                frm.add_log("接続");

                // ★ 接続確立時に共通鍵を生成して相手に送信
                try
                {
                    // If loading or wrapping the key throws, the error is logged but the session
                    // stays open with no key. Any secure_data it sends later then fails in
                    // aes_decrypt_for_session.
                    string pubKeyPem = LoadPublicKeyFromResource(); // 接続先の公開鍵取得
                    send_encrypted_session_key(session, pubKeyPem);
                    frm.add_log($"セッション {session.SessionID} に共通鍵を発行し、公開鍵で暗号化して送信しました。");
                }
                catch (Exception ex)
                {
                    frm.add_log($"共通鍵送信中にエラー: {ex.Message}");
                }
            }));
        }
        // ★ 公開鍵をリソースから取得
        private static string LoadPublicKeyFromResource()
        {
            // Decodes the embedded resource bytes as UTF-8 PEM text. The same public key is used
            // to wrap the key of every session.
            return Encoding.UTF8.GetString(Resources._public);
        }

        // ★ 接続直後に send する共通鍵送信処理
        private static void send_encrypted_session_key(WebSocketSession session, string pemPublicKey)
        {
            // Removes the PEM armor lines and line breaks, which leaves the base64
            // SubjectPublicKeyInfo that PublicKeyFactory parses. A key that is not RSA would fail
            // the cast to RsaKeyParameters.
            string cleanPem = pemPublicKey
                .Replace("-----BEGIN PUBLIC KEY-----", "")
                .Replace("-----END PUBLIC KEY-----", "")
                .Replace("\r", "")
                .Replace("\n", "")
                .Trim();
            RsaKeyParameters clientPublicKey = (RsaKeyParameters)PublicKeyFactory.CreateKey(Convert.FromBase64String(cleanPem));


            // AES鍵・IVをクライアントごとに生成
            using (var aes = Aes.Create())
            {
                // A 256-bit key is 32 bytes, and the IV is one AES block of 16 bytes. The same
                // pair is later used for every message in both directions of this session.
                aes.KeySize = 256;
                aes.GenerateKey();
                aes.GenerateIV();

                byte[] keyBytes = aes.Key;
                byte[] ivBytes = aes.IV;

                // The pair is stored before it is sent, so the key already exists when the
                // client's first secure_data message arrives. A reused SessionID simply overwrites
                // its old entry.
                lock (session_keys)
                {
                    session_keys[session.SessionID] = (keyBytes, ivBytes);
                }

                // RSA-OAEP 暗号化
                var oaepEncoding = new OaepEncoding(
                    new RsaEngine(),                   // 背景エンジン：PKCS#1 v2.2
                    new Sha256Digest(),                // ← OAEP 用 DigestAlgorithm (SHA-256)
                    new Sha256Digest(),                // ← MGF1 用 Digest (SHA-256)
                    null
                );
                // Passing true selects encryption with the public key. The client must unwrap with
                // OAEP using SHA-256 for both the digest and MGF1, or decryption fails.
                oaepEncoding.Init(true, clientPublicKey);

                // The 32-byte key fits in one OAEP block. The output is as long as the RSA
                // modulus, for example 256 bytes for a 2048-bit key.
                byte[] encryptedKeyBytes = oaepEncoding.ProcessBlock(keyBytes, 0, keyBytes.Length);

                // Base64 形式に戻す（プロトコルは今まで通り文字列で送る）
                string encryptedAesKeyBase64 = Convert.ToBase64String(encryptedKeyBytes);
                // Only the key is RSA-wrapped. The IV goes to the client as plain base64.
                string ivBase64 = Convert.ToBase64String(ivBytes);

                // The client must undo three layers: base64-decode message into this JSON, read
                // AESKey and IV, base64-decode each field, and RSA-decrypt the key.
                string tempstr = JsonConvert.SerializeObject(new { AESKey = encryptedAesKeyBase64, IV = ivBase64 });

                // クライアントに送信
                var sessionKeyMessage = new
                {
                    command = "session_key",
                    message = Convert.ToBase64String(Encoding.UTF8.GetBytes(tempstr))
                };
                // This is the only message the server sends outside the secure_data envelope.
                session.Send(JsonConvert.SerializeObject(sessionKeyMessage));
            }
        }

        /// <summary>
        /// Only "secure_data" is acted on, and any other command is ignored without a reply.
        /// Exceptions from JSON parsing or decryption inside Invoke are rethrown on this socket
        /// thread.
        /// </summary>
        private static void HandleServerNewMessageReceived(WebSocketSession session, string e)
        {
            frm.Invoke((MethodInvoker)(() =>
            {
                MessageData recv_parse = JsonConvert.DeserializeObject<MessageData>(e);
                if (recv_parse.command == "secure_data")
                {
                    // Two levels of parsing: the decrypted plaintext is itself a MessageData JSON,
                    // whose command selects the case in proc_message.
                    MessageData recv_parse2 = JsonConvert.DeserializeObject<MessageData>(aes_decrypt_for_session(session.SessionID, recv_parse.message));
                    proc_message(session, recv_parse2);
                }
            }));

        }

        /// <summary>
        /// Each case parses message into its data type, filters by delivery_name or payment_name
        /// substrings, makes sure its form exists, sets the trial flag, tags each item with the
        /// session, and shows the form. A filter mismatch or an unknown command returns with no
        /// reply to the client.
        /// </summary>
        private static void proc_message(WebSocketSession session, MessageData recv)
        {
            switch (recv.command)
            {
                case "print_pickinglist":
                    // Unlike the invoice cases, this request carries a single PickingListData
                    // rather than a list.
                    PickingListData pickinglist_data = JsonConvert.DeserializeObject<PickingListData>(recv.message);
                    // The callbacks are wired only when the form is created. A reused form keeps
                    // the printer name and tray it was given then.
                    if (frm_pickinglist == null || frm_pickinglist.IsDisposed)
                    {
                        frm_pickinglist = new PrintPickingList.FrmPrintPickingList();
                        frm_pickinglist.printer_name = Settings.Default.printer_name_picking_list;
                        frm_pickinglist.printer_tray_name = Settings.Default.printer_tray_name_picking_list;
                        // Each completed item is reported back to its own session. The form hides
                        // itself once IsEnd reports that its queue has finished.
                        frm_pickinglist.PrintComplete = (PickingListData picking_data) =>
                        {
                            frm.add_log(picking_data.id);

                            frm.notify_print_pickinglist_completed(picking_data._session, picking_data);
                            //印刷完了した場合の処理
                            if (frm_pickinglist.IsEnd() == true)
                            {
                                //印刷完了
                                frm_pickinglist.Hide();
                            }
                        };
                        frm_pickinglist.PrintError = (PickingListData picking_data) =>
                        {
                            frm.add_log(picking_data.id + ":error");

                            frm.notify_print_pickinglist_error(picking_data._session, picking_data);
                            //印刷完了した場合の処理
                            if (frm_pickinglist.IsEnd() == true)
                            {
                                //印刷完了
                                frm_pickinglist.Hide();
                            }
                        };

                    }

                    // The picking list and frm_sagawa forms take the trial flag from
                    // authority.is_trial, while the yamato cases use plan_key == "free". The flag
                    // is rewritten on every request, so the latest request decides it for the
                    // shared form.
                    if (recv.authority.is_trial == true)
                    {
                        frm_pickinglist.is_trial = true;
                    }
                    else
                    {
                        frm_pickinglist.is_trial = false;
                    }

                    // The session is stored on the item so that the callbacks reply to the client
                    // that sent it, even when several sessions queue items into the same shared
                    // form.
                    pickinglist_data._session = session;
                    frm_pickinglist.pickinglist_data_ary.Enqueue(pickinglist_data);
                    frm_pickinglist.Show();
                    // Setting TopMost to true and then false brings the form to the front without
                    // leaving it pinned above other windows.
                    frm_pickinglist.TopMost = true;
                    frm_pickinglist.TopMost = false;

                    break;
                case "print_sagawa_invoice":
                    InvoiceListData sagawa_invoice_list_data = JsonConvert.DeserializeObject<InvoiceListData>(recv.message);
                    // A list whose delivery_name lacks 佐川 is dropped without any reply.
                    if (sagawa_invoice_list_data.delivery_name.Contains("佐川") == false)
                    {
                        return;
                    }
                    if (frm_sagawa3 == null || frm_sagawa3.IsDisposed)
                    {
                        frm_sagawa3 = new FrmSagawa3Wb();
                        frm_sagawa3.user_name = Settings.Default.sagawa3_user_id;
                        frm_sagawa3.user_pass = Settings.Default.sagawa3_user_pass;
                        frm_sagawa3.printer_name = Settings.Default.printer_name_sagawa;
                        frm_sagawa3.printer_tray_name = Settings.Default.printer_tray_name_sagawa;
                        frm_sagawa3.PrintComplete = (Common.InvoiceData invoice_data) =>
                        {
                            frm.add_log(invoice_data.id + ":" + invoice_data.ret_invoice_no);

                            frm.notify_sagawa_invoice_print_completed(invoice_data._session, invoice_data);
                            //印刷完了した場合の処理
                            if (frm_sagawa3.IsEnd() == true)
                            {
                                //印刷完了
                                frm_sagawa3.Hide();
                            }
                        };
                        frm_sagawa3.PrintError = (Common.InvoiceData invoice_data) =>
                        {
                            frm.add_log(invoice_data.id + ":error");

                            frm.notify_sagawa_invoice_print_error(invoice_data._session, invoice_data);
                            //印刷完了した場合の処理
                            if (frm_sagawa3.IsEnd() == true)
                            {
                                //印刷完了
                                frm_sagawa3.Hide();
                            }
                        };
                    }
                    if (recv.authority.is_trial == true)
                    {
                        frm_sagawa3.is_trial = true;
                    }
                    else
                    {
                        frm_sagawa3.is_trial = false;
                    }

                    // Every item in the list is tagged and queued in order. An empty list still
                    // shows the form.
                    foreach (InvoiceData invoice_data in sagawa_invoice_list_data.invoice_list_data)
                    {
                        invoice_data._session = session;
                        frm_sagawa3.invoice_data_ary.Enqueue(invoice_data);
                    }
                    // The test button is hidden again on every request, because the form may have
                    // been reused.
                    frm_sagawa3.btnTest.Visible = false;
                    frm_sagawa3.Show();
                    frm_sagawa3.TopMost = true;
                    frm_sagawa3.TopMost = false;
                    break;
                case "cancel_sagawa_invoice":
                    InvoiceListData sagawa_cancel_invoice_list_data = JsonConvert.DeserializeObject<InvoiceListData>(recv.message);
                    if (sagawa_cancel_invoice_list_data.delivery_name.Contains("佐川") == false)
                    {
                        return;
                    }
                    if (frm_sagawa3_cancel == null || frm_sagawa3_cancel.IsDisposed)
                    {
                        // The cancel requests use their own form instance and callbacks, so cancel
                        // jobs never share a queue with print jobs.
                        frm_sagawa3_cancel = new FrmSagawa3CancelWb();
                        frm_sagawa3_cancel.user_name = Settings.Default.sagawa3_user_id;
                        frm_sagawa3_cancel.user_pass = Settings.Default.sagawa3_user_pass;
                        frm_sagawa3_cancel.printer_name = Settings.Default.printer_name_sagawa;
                        frm_sagawa3_cancel.PrintComplete = (Common.InvoiceData invoice_data) =>
                        {
                            frm.add_log(invoice_data.id + ":" + invoice_data.ret_invoice_no);

                            frm.notify_sagawa_invoice_cancel_completed(invoice_data._session, invoice_data);
                            //印刷完了した場合の処理
                            if (frm_sagawa3_cancel.IsEnd() == true)
                            {
                                //印刷完了
                                frm_sagawa3_cancel.Hide();
                            }
                        };
                        frm_sagawa3_cancel.PrintError = (Common.InvoiceData invoice_data) =>
                        {
                            frm.add_log(invoice_data.id + ":error");

                            frm.notify_sagawa_invoice_cancel_error(invoice_data._session, invoice_data);
                            //印刷完了した場合の処理
                            if (frm_sagawa3_cancel.IsEnd() == true)
                            {
                                //印刷完了
                                frm_sagawa3_cancel.Hide();
                            }
                        };
                    }
                    if (recv.authority.is_trial == true)
                    {
                        frm_sagawa3_cancel.is_trial = true;
                    }
                    else
                    {
                        frm_sagawa3_cancel.is_trial = false;
                    }

                    foreach (InvoiceData invoice_data in sagawa_cancel_invoice_list_data.invoice_list_data)
                    {
                        invoice_data._session = session;
                        frm_sagawa3_cancel.invoice_data_ary.Enqueue(invoice_data);
                    }
                    frm_sagawa3_cancel.btnTest.Visible = false;
                    frm_sagawa3_cancel.Show();
                    frm_sagawa3_cancel.TopMost = true;
                    frm_sagawa3_cancel.TopMost = false;
                    break;
                // The メール便 requests use frm_yamato, which is shared with the other five yamato
                // commands and is built by setup_yamato_frm.
                case "print_yamato_invoice":
                    InvoiceListData yamato_invoice_list_data = JsonConvert.DeserializeObject<InvoiceListData>(recv.message);
                    if (yamato_invoice_list_data.delivery_name.Contains("ヤマトメール便") == false)
                    {
                        return;
                    }

                    if (frm_yamato == null || frm_yamato.IsDisposed)
                    {
                        frm_yamato = frm.setup_yamato_frm();
                    }
                    int ne_pos;
                    // If TryParse fails, ne_pos becomes 0: "" or "abc" give 0, and "3" gives 3.
                    int.TryParse(yamato_invoice_list_data.nekopos_print_pos, out ne_pos);
                    frm_yamato.nekopos_print_pos = ne_pos;

                    if (recv.authority.plan_key == "free")
                    {
                        frm_yamato.is_trial = true;
                    }
                    else
                    {
                        frm_yamato.is_trial = false;
                    }
                    foreach (InvoiceData invoice_data in yamato_invoice_list_data.invoice_list_data)
                    {
                        //差し替え文字処理
                        invoice_data.name1 = invoice_data.name1.Replace("'", @"\'");
                        // Puts a backslash before each apostrophe, so O'Neil becomes O\'Neil. Only
                        // the two queued メール便 and 宅急便-style cases do this, not the saved or
                        // collect cases. A null field would throw here.
                        invoice_data.name2 = invoice_data.name2.Replace("'", @"\'");
                        invoice_data.bilname = invoice_data.bilname.Replace("'", @"\'");
                        invoice_data.tyomei = invoice_data.tyomei.Replace("'", @"\'");
                        invoice_data._session = session;
                        frm_yamato.invoice_data_ary.Enqueue(invoice_data);
                    }

                    frm_yamato.btnTest.Visible = false;
                    frm_yamato.btnPrintSaveIssueTest.Visible = false;
                    frm_yamato.Show();
                    frm_yamato.TopMost = true;
                    frm_yamato.TopMost = false;

                    break;
                // Saved requests go to the saved_issue_data_ary list instead of the
                // invoice_data_ary queue.
                case "print_yamato_saved_invoice":
                    InvoiceListData yamato_saved_invoice_list_data = JsonConvert.DeserializeObject<InvoiceListData>(recv.message);
                    if (yamato_saved_invoice_list_data.delivery_name.Contains("ヤマトメール便") == false)
                    {
                        return;
                    }

                    if (frm_yamato == null || frm_yamato.IsDisposed)
                    {
                        frm_yamato = frm.setup_yamato_frm();
                    }
                    // ne_pos was declared in the print_yamato_invoice section, but all switch
                    // sections share one scope. TryParse's out parameter assigns it before it is
                    // used here.
                    int.TryParse(yamato_saved_invoice_list_data.nekopos_print_pos, out ne_pos);
                    frm_yamato.nekopos_print_pos = ne_pos;

                    switch (recv.authority.plan_key)
                    {
                        case "free":
                            frm_yamato.is_trial = true;
                            break;
                        default:
                            frm_yamato.is_trial = false;
                            break;
                    }
                    foreach (InvoiceData invoice_data in yamato_saved_invoice_list_data.invoice_list_data)
                    {
                        invoice_data._session = session;
                        frm_yamato.saved_issue_data_ary.Add(invoice_data);
                    }

                    frm_yamato.btnTest.Visible = false;
                    frm_yamato.btnPrintSaveIssueTest.Visible = false;
                    frm_yamato.Show();
                    frm_yamato.TopMost = true;
                    frm_yamato.TopMost = false;

                    break;
                // Accepted only when delivery_name contains ヤマト運輸 and payment_name lacks 代金引換. For
                // example, "ヤマト運輸" with "銀行振込" passes, and "ヤマト運輸" with "代金引換" returns.
                case "print_yamato_takuhai_invoice":

                    InvoiceListData yamato_takuhai_invoice_list_data = JsonConvert.DeserializeObject<InvoiceListData>(recv.message);
                    if (yamato_takuhai_invoice_list_data.delivery_name.Contains("ヤマト運輸") == false || yamato_takuhai_invoice_list_data.payment_name.Contains("代金引換") == true)
                    {
                        return;
                    }

                    if (frm_yamato == null || frm_yamato.IsDisposed)
                    {
                        frm_yamato = frm.setup_yamato_frm();
                    }

                    switch (recv.authority.plan_key)
                    {
                        case "free":
                            frm_yamato.is_trial = true;
                            break;
                        default:
                            frm_yamato.is_trial = false;
                            break;
                    }
                    foreach (InvoiceData invoice_data in yamato_takuhai_invoice_list_data.invoice_list_data)
                    {
                        //差し替え文字処理
                        invoice_data.name1 = invoice_data.name1.Replace("'", @"\'");
                        invoice_data.name2 = invoice_data.name2.Replace("'", @"\'");
                        invoice_data.bilname = invoice_data.bilname.Replace("'", @"\'");
                        invoice_data.tyomei = invoice_data.tyomei.Replace("'", @"\'");
                        invoice_data._session = session;
                        frm_yamato.invoice_data_ary.Enqueue(invoice_data);
                    }

                    frm_yamato.btnTest.Visible = false;
                    frm_yamato.btnPrintSaveIssueTest.Visible = false;
                    frm_yamato.Show();
                    frm_yamato.TopMost = true;
                    frm_yamato.TopMost = false;

                    break;
                case "print_yamato_takuhai_saved_invoice":
                    InvoiceListData yamato_takuhai_saved_invoice_list_data = JsonConvert.DeserializeObject<InvoiceListData>(recv.message);
                    if (yamato_takuhai_saved_invoice_list_data.delivery_name.Contains("ヤマト運輸") == false || yamato_takuhai_saved_invoice_list_data.payment_name.Contains("代金引換") == true)
                    {
                        return;
                    }

                    if (frm_yamato == null || frm_yamato.IsDisposed)
                    {
                        frm_yamato = frm.setup_yamato_frm();
                    }

                    switch (recv.authority.plan_key)
                    {
                        case "free":
                            frm_yamato.is_trial = true;
                            break;
                        default:
                            frm_yamato.is_trial = false;
                            break;
                    }
                    foreach (InvoiceData invoice_data in yamato_takuhai_saved_invoice_list_data.invoice_list_data)
                    {
                        invoice_data._session = session;
                        frm_yamato.saved_issue_data_ary.Add(invoice_data);
                    }

                    frm_yamato.btnTest.Visible = false;
                    frm_yamato.btnPrintSaveIssueTest.Visible = false;
                    frm_yamato.Show();
                    frm_yamato.TopMost = true;
                    frm_yamato.TopMost = false;

                    break;

                // The opposite payment filter from the 宅急便-style case: payment_name must contain
                // 代金引換. These items are queued without apostrophe escaping.
                case "print_yamato_collect_invoice":
                    InvoiceListData yamato_collect_invoice_list_data = JsonConvert.DeserializeObject<InvoiceListData>(recv.message);
                    if (yamato_collect_invoice_list_data.delivery_name.Contains("ヤマト運輸") == false || yamato_collect_invoice_list_data.payment_name.Contains("代金引換") == false)
                    {
                        return;
                    }

                    if (frm_yamato == null || frm_yamato.IsDisposed)
                    {
                        frm_yamato = frm.setup_yamato_frm();
                    }

                    switch (recv.authority.plan_key)
                    {
                        case "free":
                            frm_yamato.is_trial = true;
                            break;
                        default:
                            frm_yamato.is_trial = false;
                            break;
                    }
                    foreach (InvoiceData invoice_data in yamato_collect_invoice_list_data.invoice_list_data)
                    {
                        invoice_data._session = session;
                        frm_yamato.invoice_data_ary.Enqueue(invoice_data);
                    }

                    frm_yamato.btnTest.Visible = false;
                    frm_yamato.btnPrintSaveIssueTest.Visible = false;
                    frm_yamato.Show();
                    frm_yamato.TopMost = true;
                    frm_yamato.TopMost = false;

                    break;
                case "print_yamato_collect_saved_invoice":
                    InvoiceListData yamato_collect_saved_invoice_list_data = JsonConvert.DeserializeObject<InvoiceListData>(recv.message);
                    // The same filter as the collect print case, written as a positive test. A
                    // mismatch breaks out of the switch, which has the same effect as returning.
                    if (yamato_collect_saved_invoice_list_data.delivery_name.Contains("ヤマト運輸") == true && yamato_collect_saved_invoice_list_data.payment_name.Contains("代金引換") == true)
                    {
                        if (frm_yamato == null || frm_yamato.IsDisposed)
                        {
                            frm_yamato = frm.setup_yamato_frm();
                        }

                        switch (recv.authority.plan_key)
                        {
                            case "free":
                                frm_yamato.is_trial = true;
                                break;
                            default:
                                frm_yamato.is_trial = false;
                                break;
                        }
                        foreach (InvoiceData invoice_data in yamato_collect_saved_invoice_list_data.invoice_list_data)
                        {
                            invoice_data._session = session;
                            frm_yamato.saved_issue_data_ary.Add(invoice_data);
                        }

                        frm_yamato.btnTest.Visible = false;
                        frm_yamato.btnPrintSaveIssueTest.Visible = false;
                        frm_yamato.Show();
                        frm_yamato.TopMost = true;
                        frm_yamato.TopMost = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds a yamato form from the saved settings and wires its callbacks. Results are routed
        /// by substring, in order: メール便 in delivery_method_name, then 代金引換 in payment_method_name,
        /// else the fallback. So a メール便 item whose payment mentions 代金引換 still gets the メール便
        /// notice.
        /// </summary>
        private YamatoB2Wb.FrmYamatoB2Wb setup_yamato_frm()
        {
            FrmYamatoB2Wb frm_yamato = new FrmYamatoB2Wb();
            frm_yamato.user_name = Settings.Default.yamato_user_id;
            frm_yamato.user_pass = Settings.Default.yamato_user_pass;
            frm_yamato.printer_name = Settings.Default.printer_name_yamato;
            frm_yamato.printer_name_nekopos = Settings.Default.printer_name_yamato_nekopos;
            frm_yamato.PrintComplete = (Common.InvoiceData invoice_data) =>
            {
                frm.add_log(invoice_data.id + ":" + invoice_data.ret_invoice_no);
                if (invoice_data.delivery_method_name.IndexOf("メール便") >= 0)
                {
                    frm.notify_yamato_invoice_print_completed(invoice_data._session, invoice_data);
                }
                else if (invoice_data.payment_method_name.IndexOf("代金引換") >= 0)
                {
                    frm.notify_yamato_collect_invoice_print_completed(invoice_data._session, invoice_data);
                }
                else
                {
                    frm.notify_yamato_takuhai_invoice_print_completed(invoice_data._session, invoice_data);
                }
                //印刷完了した場合の処理
                if (frm_yamato.IsEnd() == true)
                {
                    //印刷完了
                    frm_yamato.Hide();
                }
            };

            frm_yamato.PrintError = (Common.InvoiceData invoice_data) =>
            {
                frm.add_log(invoice_data.id + ":error");
                frm.notify_yamato_invoice_print_error(invoice_data._session, invoice_data);
                //印刷完了した場合の処理
                if (frm_yamato.IsEnd() == true)
                {
                    //印刷完了
                    frm_yamato.Hide();
                }
            };

            // Logs each item and keeps the session of the last item in the list. An empty list
            // leaves sess null, so nothing is sent, and invoice_data_ary[0] is read only for a
            // non-empty list.
            frm_yamato.PrintSaveIssueComplete = (List<Common.InvoiceData> invoice_data_ary) =>
            {
                WebSocketSession sess = null;
                for (int i = 0; i < invoice_data_ary.Count; i++)
                {
                    Common.InvoiceData invoice_data = invoice_data_ary[i];
                    frm.add_log(invoice_data.id + ":" + invoice_data.ret_invoice_no);
                    sess = invoice_data._session;
                }
                if (sess != null)
                {
                    if (invoice_data_ary[0].delivery_method_name.IndexOf("メール便") >= 0)
                    {
                        frm.notify_yamato_save_invoice_print_completed(sess, invoice_data_ary);
                    }
                    else if (invoice_data_ary[0].payment_method_name.IndexOf("代金引換") >= 0)
                    {
                        frm.notify_yamato_collect_save_invoice_print_completed(sess, invoice_data_ary);
                    }
                    else
                    {
                        frm.notify_yamato_takuhai_save_invoice_print_completed(sess, invoice_data_ary);
                    }
                }
                //印刷完了した場合の処理
                if (frm_yamato.IsEnd() == true)
                {
                    //印刷完了
                    frm_yamato.Hide();
                }
            };
            // Routes errors in the same order as PrintComplete, so each failure goes back under
            // the command of its category.
            frm_yamato.PrintError = (Common.InvoiceData invoice_data) =>
            {
                frm.add_log(invoice_data.id + ":error");
                //すぐには発行されない時
                if (invoice_data.delivery_method_name.IndexOf("メール便") >= 0)
                {
                    frm.notify_yamato_invoice_print_error(invoice_data._session, invoice_data);
                }
                else if (invoice_data.payment_method_name.IndexOf("代金引換") >= 0)
                {
                    frm.notify_yamato_collect_invoice_print_error(invoice_data._session, invoice_data);
                }
                else
                {
                    frm.notify_yamato_takuhai_invoice_print_error(invoice_data._session, invoice_data);
                }
                //印刷完了した場合の処理
                if (frm_yamato.IsEnd() == true)
                {
                    //印刷完了
                    frm_yamato.Hide();
                }
            };
            return frm_yamato;
        }
        
        /// <summary>
        /// Maps a SessionID to that session's AES key and IV. It is written on connect, read by
        /// aes_encrypt_for_session and aes_decrypt_for_session, and cleared on close. Every access
        /// takes a lock on this dictionary, because socket threads and the UI thread both touch it.
        /// </summary>
        static Dictionary<string, (byte[] key, byte[] iv)> session_keys = new Dictionary<string, (byte[] key, byte[] iv)>();
        /// <summary>
        /// Runs on a socket thread and does nothing if frm is not yet set. Once the key is removed,
        /// any later notify_ call for this session throws in aes_encrypt_for_session.
        /// </summary>
        private static void HandleServerSessionClosed(WebSocketSession session, CloseReason e)
        {
            if (frm != null)
            {
                lock (frm.session_ary)
                {
                    frm.session_ary.Remove(session.SessionID);
                }

                lock (session_keys)
                {
                    if (session_keys.ContainsKey(session.SessionID))
                    {
                        session_keys.Remove(session.SessionID);
                    }
                }

                //切断があった場合はログ出力
                frm.Invoke((MethodInvoker)(() =>
                {
                    frm.add_log("切断");
                }));
            }
        }

        /// <summary>
        /// Uses the .NET Aes defaults, CBC with PKCS7 padding. Closing the writer also closes the
        /// CryptoStream, which writes the final padded block before ms.ToArray. For example, 20
        /// plaintext bytes become 32 cipher bytes, which are 44 base64 characters.
        /// </summary>
        private static string aes_encrypt_for_session(string sessionId, string plainText)
        {
            lock (session_keys)
            {
                // There is no key if the key exchange failed on connect or the session has already
                // closed.
                if (!session_keys.ContainsKey(sessionId))
                    throw new Exception($"セッション鍵が存在しません");

                var (key, iv) = session_keys[sessionId];

                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = iv;

                    using (var encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                    using (MemoryStream ms = new MemoryStream())
                    using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    using (StreamWriter sw = new StreamWriter(cs))
                    {
                        sw.Write(plainText);
                        sw.Close();
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// The inverse of aes_encrypt_for_session with the same key and IV. StreamReader decodes
        /// UTF-8 by default, which matches the writer's default encoding.
        /// </summary>
        private static string aes_decrypt_for_session(string sessionId, string base64Cipher)
        {
            lock (session_keys)
            {
                if (!session_keys.ContainsKey(sessionId))
                    throw new Exception($"セッション鍵が存在しません");

                var (key, iv) = session_keys[sessionId];

                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = iv;

                    using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                    using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(base64Cipher)))
                    using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    using (StreamReader sr = new StreamReader(cs))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// The form starts minimized and is not shown in the taskbar, so clicking the tray icon is
        /// how it is brought back. The TopMost toggle raises it to the front.
        /// </summary>
        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            frm.WindowState = FormWindowState.Normal;
            frm.TopMost = true;
            frm.TopMost = false;
        }

        /// <summary>
        /// When the feed has something new, this calls CheckForUpdatesAsync, which queries the feed
        /// a second time before asking the user. Exceptions from either call are shown in a message
        /// box.
        /// </summary>
        private async void btnUpdateApp_Click(object sender, EventArgs e)
        {

            var mgr = new UpdateManager(update_url);

            try
            {
                // check for new version
                var newVersion = await mgr.CheckForUpdatesAsync();
                if (newVersion == null)
                {
                    MessageBox.Show("最新版です");
                }
                else
                {
                    await CheckForUpdatesAsync();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("更新を確認できませんでした: " + ex.Message);
            }
        }

        /// <summary>
        /// Changes made here reach a worker form only once that form is created again, because
        /// settings are copied in at creation.
        /// </summary>
        private void btnSetting_Click(object sender, EventArgs e)
        {

            FrmSetting frm = new FrmSetting();
            frm.ShowDialog();
        }

        private void btnWizard_Click(object sender, EventArgs e)
        {
            open_wizard();
        }

        /// <summary>
        /// Copies the current sagawa3 and picking-list settings into the wizard and saves them back
        /// only when it returns OK. The yamato settings are not passed through it.
        /// </summary>
        private void open_wizard()
        {
            Wizard.FrmWizard frm = new FrmWizard();
            frm.sagawa3_user_id = Settings.Default.sagawa3_user_id;
            frm.sagawa3_user_pass = Settings.Default.sagawa3_user_pass;
            frm.printer_name_sagawa = Settings.Default.printer_name_sagawa;
            frm.printer_tray_name_sagawa = Settings.Default.printer_tray_name_sagawa;
            frm.printer_name_picking_list = Settings.Default.printer_name_picking_list;
            frm.printer_tray_name_picking_list = Settings.Default.printer_tray_name_picking_list;

            if (frm.ShowDialog() == DialogResult.OK)
            {
                Settings.Default.sagawa3_user_id = frm.sagawa3_user_id;
                Settings.Default.sagawa3_user_pass = frm.sagawa3_user_pass;
                Settings.Default.printer_name_sagawa = frm.printer_name_sagawa;
                Settings.Default.printer_tray_name_sagawa = frm.printer_tray_name_sagawa;
                Settings.Default.printer_name_picking_list = frm.printer_name_picking_list;
                Settings.Default.printer_tray_name_picking_list = frm.printer_tray_name_picking_list;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Only minimizes the window. The server keeps running, and clicking the tray icon restores
        /// the window.
        /// </summary>
        private void btnHide_Click(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
