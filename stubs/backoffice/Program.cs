// バックオフィスの代役のコマンドライン: 命令名と、その命令のデータ（JSON ファイル）を一つ送り、
// 返信（…_completed / …_error）を表示する。接続先は環境変数 BACKOFFICE_URL（既定 ws://127.0.0.1:2020）。
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;

namespace BackOffice
{
    internal static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: BackOffice.exe <command> <data.json> [timeout seconds]");
                return 2;
            }
            string url = Environment.GetEnvironmentVariable("BACKOFFICE_URL") ?? "ws://127.0.0.1:2020";
            var timeout = TimeSpan.FromSeconds(args.Length > 2 ? int.Parse(args[2]) : 300);
            object data = JsonConvert.DeserializeObject(File.ReadAllText(args[1]));
            string command = args[0];
            string batch = command.EndsWith("_saved_invoice") ? command.Substring(0, command.Length - "_saved_invoice".Length) : null;
            Func<string, bool> is_reply = c => c == command + "_completed" || c == command + "_error"
                || (batch != null && (c == batch + "_save_invoice_ary_completed" || c == batch + "_invoice_error"));
            int expected = command == "print_pickinglist" ? 1 : ((Newtonsoft.Json.Linq.JToken)data)["invoice_list_data"].Count();

            using (var client = new BackOfficeClient())
            {
                client.Connect(url, TimeSpan.FromSeconds(30));
                Console.WriteLine("接続し、共通鍵を受け取りました");
                client.Send(command, data);
                for (int i = 0; i < expected; i++)
                {
                    Reply reply = client.WaitAny(is_reply, timeout);
                    if (reply == null)
                    {
                        Console.WriteLine("時間切れ");
                        return 1;
                    }
                    Console.WriteLine(reply.command + " " + reply.message);
                    if (reply.command.EndsWith("_ary_completed"))
                        break;
                }
            }
            return 0;
        }
    }
}
