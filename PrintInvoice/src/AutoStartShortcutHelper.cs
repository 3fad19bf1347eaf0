/*
 * Turns launch-at-logon on and off by creating or deleting a shortcut named after the app in the
 * current user's Startup folder. Whether that .lnk file exists is the only state. IsEnabled checks
 * it, and SetEnable and Ensure consult it before calling Enable or Disable. Enable writes the
 * shortcut through a hidden PowerShell script that drives the WScript.Shell COM object.
 */
using System;
using System.Diagnostics;
using System.IO;

public static class AutoStartShortcutHelper
{
    // Startup フォルダのパスを取得（ログオン時に自動起動）
    private static string GetStartupFolder()
    {
        return Environment.GetFolderPath(Environment.SpecialFolder.Startup);
    }

    // 起動フォルダにあるショートカットファイルのパス
    private static string GetShortcutPath(string appName)
    {
        // For appName "PrintInvoice" this yields the Startup folder path joined with
        // "PrintInvoice.lnk".
        return Path.Combine(GetStartupFolder(), appName + ".lnk");
    }

    // 状態確認
    public static bool IsEnabled(string appName)
    {
        string shortcutPath = GetShortcutPath(appName);
        return File.Exists(shortcutPath);
    }

    // 有効化：起動時実行用のショートカットを Startup フォルダに作成
    public static void Enable(string appName, string targetPath, string arguments)
    {
        string startupFolder = GetStartupFolder();
        // Created up front so the shortcut has a directory to be saved into.
        if (!Directory.Exists(startupFolder))
        {
            Directory.CreateDirectory(startupFolder);
        }

        string shortcutPath = GetShortcutPath(appName);

        // 作業ディレクトリを、アプリケーションのパスにする
        string workingDir = Path.GetDirectoryName(targetPath);
        // A bare file name gives an empty directory. BaseDirectory ends with a separator, so
        // GetDirectoryName of "C:\App\" returns "C:\App", the application folder itself.
        if(string.IsNullOrEmpty(workingDir)){
            workingDir = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
        }
        
        string psCommand = BuildPowerShellForShortcut(
            shortcutPath, targetPath, workingDir, appName, arguments
        );

        var psi = new ProcessStartInfo
        {
            FileName = "powershell",
            Arguments = "-NoProfile -ExecutionPolicy Bypass -Command " + psCommand,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        // Waiting means the shortcut exists by the time Enable returns, so a following IsEnabled
        // call sees it.
        using (var p = Process.Start(psi))
        {
            if (p != null)
            {
                p.WaitForExit();
            }
        }
    }

    // 無効化：Startup フォルダのショートカットを削除
    public static void Disable(string appName)
    {
        string shortcutPath = GetShortcutPath(appName);

        try
        {
            // A missing shortcut leaves nothing to delete, so disabling twice does nothing more.
            if (File.Exists(shortcutPath))
            {
                File.Delete(shortcutPath);
            }
        }
        catch (IOException)
        {
            // ファイルが使用中の場合など
            throw;
        }
    }

    // 状態切り替え（有効にしたいときは true）
    public static void SetEnable(bool enable, string appName, string targetPath, string arguments)
    {
        // Only a change of state acts. Enabling while a shortcut already exists does nothing, so
        // its old target and arguments stay as they were. Ensure behaves the same way.
        bool current = IsEnabled(appName);
        if (current && !enable)
        {
            // 今有効なのでOFFに
            Disable(appName);
        }
        else if (!current && enable)
        {
            // 今無効なのでONに
            Enable(appName, targetPath, arguments);
        }
        // それ以外は何もしない
    }

    // このアプリの起動時実行を有効化する（未設定の場合のみ）
    public static void Ensure(string appName, string targetPath, string arguments)
    {
        // ショートカットが無いときだけ Enable する
        if (!IsEnabled(appName))
        {
            Enable(appName, targetPath, arguments);
        }
    }

    // Startup 用のショートカットを作成する PowerShell コマンド文字列を生成
    private static string BuildPowerShellForShortcut(
        string shortcutPath,
        string targetPath,
        string workingDir,
        string description,
        string arguments
    )
    {
        // シングルクオートを PowerShell エスケープ（''）
        Func<string, string> esc = (s) => (s ?? string.Empty).Replace("'", "''");

        // Startup フォルダ向け：WindowStyle=1 は通常ウィンドウ起動
        string psCommand =
              "$WshShell = New-Object -ComObject WScript.Shell;"
            + $"$S = $WshShell.CreateShortcut('{esc(shortcutPath)}');"
            + $"$S.TargetPath = '{esc(targetPath)}';"
            + $"$S.WorkingDirectory = '{esc(workingDir)}';"
            + $"$S.WindowStyle = 1;"
            + $"$S.Description = '{esc(description)}';";

        // Each value sits in single quotes with inner quotes doubled, so Bob's becomes 'Bob''s',
        // and null becomes ''. Arguments is set only when non-empty.
        if (!string.IsNullOrEmpty(arguments))
        {
            psCommand += $"$S.Arguments = '{esc(arguments)}';";
        }

        // Property assignments only change the in-memory shortcut object. Save writes the .lnk
        // file.
        psCommand += "$S.Save();";
        return psCommand;
    }
}
