/*
 * Drives FrmYamatoB2Wb's WebView2 through login one state per tick: each tick runs one script for
 * the current step and moves on only when it returns true, otherwise the same step retries on the
 * next tick. The usual path is Start, Login, MoveToMenu, MenuCheck and End, or Start straight to
 * End when the menu is already showing. The caller keeps ticking until IsEnd returns true.
 */
using System.Threading.Tasks;

namespace YamatoB2Wb
{
    /// <summary>
    /// ヤマトビジネスメンバーズにログインし、B2 のメニューまで進める。
    /// タイマーの 1 回につき 1 ステップ。スクリプトが true を返したときだけ次のステップへ進む。
    /// </summary>
    public class YamatoLoginLogic
    {
        private enum EnmStep
        {
            Start,
            Login,
            MoveToMenu,
            MenuCheck,
            End,
        }

        // B2 のメニュー（個別発行と保存分発行のリンク）が表示されているか
        private const string menu_showing = @"document.querySelector('#single_issue_reg') != null &&
     document.querySelector('#save_issue_search') != null";

        private FrmYamatoB2Wb _frm = null;
        /// <summary>
        /// Only ever moves forward, and End has no case in tick, so further ticks after the end do
        /// nothing.
        /// </summary>
        private EnmStep step = EnmStep.Start;

        public YamatoLoginLogic(FrmYamatoB2Wb frm)
        {
            _frm = frm;
        }

        public bool IsEnd()
        {
            return step == EnmStep.End;
        }

        public async Task tick()
        {
            switch (step)
            {
                case EnmStep.Start:
                    await ProcessStart();
                    break;
                case EnmStep.Login:
                    await ProcessLogin();
                    break;
                case EnmStep.MoveToMenu:
                    await ProcessMoveToMenu();
                    break;
                case EnmStep.MenuCheck:
                    await ProcessMenuCheck();
                    break;
            }
        }

        private async Task ProcessStart()
        {
            // メニューが表示中ならセッションが生きているので、そのまま終了
            // そうでなければ今のページに目印を付けてからトップへ移動する（目印のないページが移動後のページ）
            string script = @"(function(){
var correct = false;

if ( " + menu_showing + @" ) {
  correct = true;
}
else {
  window._yamato_login_leave = true;
}

return correct;
                })();";

            // ExecuteScriptAsync returns the script's value serialized as JSON, so a boolean true
            // arrives as the text "true".
            string val = await _frm.webView21.CoreWebView2.ExecuteScriptAsync(script);

            if (val == "true")
            {
                step = EnmStep.End;
                return;
            }

            // Navigate is not awaited, so the next tick may still see the old page; ProcessLogin
            // waits until the marker is gone, which shows the new page has replaced it.
            _frm.webView21.CoreWebView2.Navigate(_frm.root_url);

            step = EnmStep.Login;
        }

        private async Task ProcessLogin()
        {
            // ログイン画面なら ID とパスワードを入れてログイン、ログイン済みのトップならそのまま次へ
            string script = @"(function(){
var correct = false;

var login_id = document.querySelector('#login_id');
var login_pass = document.querySelector('#login_pass');
var login_btn = document.querySelector('#login_btn');
var b2_link = document.querySelector('#b2_link');

if ( typeof _yamato_login_leave == 'undefined' &&
     document.readyState == 'complete' ) {

  if ( b2_link != null ) {
    correct = true;
  }
  else if ( login_id != null && login_pass != null && login_btn != null ) {
    login_id.value = '" + FrmYamatoB2Wb.EscapeJs(_frm.user_name) + @"';
    login_pass.value = '" + FrmYamatoB2Wb.EscapeJs(_frm.user_pass) + @"';
    login_btn.click();
    correct = true;
  }
}

return correct;
                })();";

            string val = await _frm.webView21.CoreWebView2.ExecuteScriptAsync(script);

            // Returning without changing step repeats the login step on the next tick, for example
            // while the page is still loading.
            if (val != "true")
            {
                return;
            }

            // The script also returns true when the top page already shows b2_link, so an existing
            // session skips typing the credentials.
            step = EnmStep.MoveToMenu;
        }

        private async Task ProcessMoveToMenu()
        {
            // ログイン後のトップから B2 のメニューへ
            string script = @"(function(){
var correct = false;

var b2_link = document.querySelector('#b2_link');

if ( document.readyState == 'complete' &&
     b2_link != null ) {
  correct = true;
  b2_link.click();
}

return correct;
                })();";

            string val = await _frm.webView21.CoreWebView2.ExecuteScriptAsync(script);

            if (val != "true")
            {
                return;
            }

            // MoveToMenu itself retries until the page is complete and b2_link exists.
            step = EnmStep.MenuCheck;
        }

        private async Task ProcessMenuCheck()
        {
            string script = @"(function(){
var correct = false;

if ( document.readyState == 'complete' &&
     " + menu_showing + @" &&
     typeof guardFlg != 'undefined' && !guardFlg ) {
  correct = true;
}

return correct;
                })();";

            // Besides the two menu links, the page must define a global guardFlg whose value is
            // false; until then this step repeats.
            string val = await _frm.webView21.CoreWebView2.ExecuteScriptAsync(script);

            if (val != "true")
            {
                return;
            }

            step = EnmStep.End;
        }
    }
}
