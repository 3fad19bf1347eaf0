// Stand-in for the Sagawa portal as the program drives it (FrmSagawa3Wb, FrmSagawa3CancelWb): the e-service login on
// www.e-service.sagawa-exp.co.jp and the e飛伝Ⅲ label system on e-hiden3.sagawa-exp.co.jp (menu, label form with its
// Vue data stand-in, label download, issued-label list with delete). Served by server.js; state for tests: `state`.
'use strict';
const crypto = require('crypto');
const { PDFDocument, StandardFonts } = require('pdf-lib');

const USER = process.env.PORTAL_SAGAWA_USER || 'test-user';
const PASS = process.env.PORTAL_SAGAWA_PASS || 'test-pass';
const LOGIN_URL = 'https://www.e-service.sagawa-exp.co.jp/portal/do/login/show?fr=bs';
const MENU_URL = 'https://e-hiden3.sagawa-exp.co.jp/a/nsx/web/menu';
const DOWNLOAD = '/a/nsx/rest/rdev/service/NSIIIM01B34/directdownload';
// 時間帯指定の区分
const TIMEZONES = { '00': '', '01': '08:00-12:00', '12': '12:00-14:00', '14': '14:00-16:00', '16': '16:00-18:00',
  '18': '18:00-20:00', '19': '19:00-21:00' };
const PREFS = ('北海道 青森県 岩手県 宮城県 秋田県 山形県 福島県 茨城県 栃木県 群馬県 埼玉県 千葉県 東京都 神奈川県 新潟県 富山県 ' +
  '石川県 福井県 山梨県 長野県 岐阜県 静岡県 愛知県 三重県 滋賀県 京都府 大阪府 兵庫県 奈良県 和歌山県 鳥取県 島根県 岡山県 ' +
  '広島県 山口県 徳島県 香川県 愛媛県 高知県 福岡県 佐賀県 長崎県 熊本県 大分県 宮崎県 鹿児島県 沖縄県').split(' ');

// logins: every login attempt; labels: issued labels with every received field; deleted: the cancelled ones
const state = { logins: [], labels: [], deleted: [] };
const sessions = new Map();
let last_no = 100000000000 + crypto.randomInt(0, 800000000000);

function send(res, code, type, body, headers) {
  res.writeHead(code, Object.assign({ 'Content-Type': type, 'Cache-Control': 'no-store' }, headers || {}));
  res.end(body);
  return true;
}
const html = (res, body) => send(res, 200, 'text/html; charset=utf-8', body);
const json = (res, code, obj) => send(res, code, 'application/json; charset=utf-8', JSON.stringify(obj));

function cookie(req, name) {
  const m = new RegExp('(?:^|;\\s*)' + name + '=([^;]*)').exec(req.headers.cookie || '');
  return m ? m[1] : '';
}

function parseForm(req, body) {
  const type = req.headers['content-type'] || '';
  const text = body.toString('utf8');
  const b = /multipart\/form-data.*boundary=(?:"([^"]+)"|([^;]+))/.exec(type);
  if (b) {
    const out = {};
    for (const part of text.split('--' + (b[1] || b[2]))) {
      const i = part.indexOf('\r\n\r\n');
      const name = i < 0 ? null : /name="([^"]*)"/.exec(part.slice(0, i));
      if (name) out[name[1]] = part.slice(i + 4).replace(/\r\n$/, '');
    }
    return out;
  }
  if (/json/.test(type)) return JSON.parse(text || '{}');
  return Object.fromEntries(new URLSearchParams(text));
}

const plainNo = (no) => String(no || '').replace(/-/g, '');
const hyphenNo = (no) => no.replace(/^(\d{4})(\d{4})(\d{4})$/, '$1-$2-$3');
// Helvetica は ASCII のみ: 全角英数を半角にし、残りの非 ASCII は落とす
const ascii = (s) => String(s || '').replace(/[\uff01-\uff5e]/g, (c) => String.fromCharCode(c.charCodeAt(0) - 0xfee0))
  .replace(/[^\x20-\x7e]/g, '').trim();

function checkLabel(d) {
  const errors = [];
  if (!/^\d{3}-?\d{4}$/.test(d.otdkSkYbn || '')) errors.push('otdkSkYbn');
  if (!d.otdkSkJsy1) errors.push('otdkSkJsy1');
  if (!d.otdkSkNm1) errors.push('otdkSkNm1');
  if (!/^[0-9-]{10,13}$/.test(d.otdkSkTel || '')) errors.push('otdkSkTel');
  if (!d.ssanTencd) errors.push('ssanTencd');
  if (!(d.timezoneKbn in TIMEZONES)) errors.push('timezoneKbn');
  if (d.haiSiYmd && !/^\d{4}\/\d{2}\/\d{2}$/.test(d.haiSiYmd)) errors.push('haiSiYmd');
  if (d.kesaiBetuKbn === '1' && !/^\d[\d,]*$/.test(d.daibiKin || '')) errors.push('daibiKin');
  if (d.naiSyohizeiGaku && !/^\d[\d,]*$/.test(d.naiSyohizeiGaku)) errors.push('naiSyohizeiGaku');
  if (!Array.isArray(d.nisugataHinNmData) || !d.nisugataHinNmData[0]) errors.push('nisugataHinNmData');
  return errors;
}

async function labelPdf(l) {
  const doc = await PDFDocument.create();
  const page = doc.addPage([360, 252]);
  const font = await doc.embedFont(StandardFonts.Helvetica);
  const lines = l.test ? ['TEST PRINT', 'To ' + ascii(l.otdkSkYbn)] : [
    'SAGAWA HIKYAKU TAKUHAIBIN',
    'No. ' + hyphenNo(l.toiOkjNo),
    'Issued ' + l.issuedAt.slice(0, 16).replace('T', ' ') + ' UTC  Branch ' + ascii(l.ssanTencd),
    'To ' + ascii(l.otdkSkYbn) + '  Tel ' + ascii(l.otdkSkTel),
    'Delivery date ' + (ascii(l.haiSiYmd) || '-') + '  Time ' + l.timezoneKbn +
      (TIMEZONES[l.timezoneKbn] ? ' (' + TIMEZONES[l.timezoneKbn] + ')' : ''),
    l.kesaiBetuKbn === '1' ? 'COD ' + ascii(l.daibiKin) + ' JPY (tax ' + (ascii(l.naiSyohizeiGaku) || '0') + ')' : 'Paid',
    'Seals ' + ([l.siSeal1, l.siSeal2, l.siSeal3].filter(Boolean).map(ascii).join(' ') || '-'),
    'Notes ' + [1, 2, 3].filter((i) => l.nisugataHinNmData[0]['hinNm' + i]).length,
  ];
  lines.forEach((t, i) => page.drawText(t, { x: 16, y: 226 - i * 18, size: 11, font }));
  return Buffer.from(await doc.save());
}

async function download(req, res, body, user) {
  const f = parseForm(req, body);
  let d;
  try {
    d = JSON.parse(f.jsondata);
  } catch (e) {
    return json(res, 400, { errors: ['jsondata'] });
  }
  if (!f.wt) return json(res, 400, { errors: ['wt'] });
  // 同じ wt (印刷操作ごとの番号) にはすでに発行した送り状を返す
  let label = state.labels.find((l) => l.wt === f.wt && l.user === user);
  if (!label && d.test) label = Object.assign({}, d, { test: true });
  if (!label) {
    const errors = checkLabel(d);
    if (errors.length) return json(res, 400, { errors });
    last_no += 1 + crypto.randomInt(0, 9);
    label = Object.assign({}, d, { toiOkjNo: String(last_no), wt: f.wt, user, issuedAt: new Date().toISOString() });
    state.labels.push(label);
  }
  return send(res, 200, 'application/pdf', await labelPdf(label), { 'Content-Disposition': 'inline; filename="label.pdf"' });
}

function list(c, user) {
  if (c.hakkoKbn !== '1') return []; // 未発行 (保存のみ) の送り状はこの stand-in では作られない
  const from = plainNo(c.toiOkjNoFrom);
  const to = plainNo(c.toiOkjNoTo);
  return state.labels.filter((l) => l.user === user && (!from || l.toiOkjNo >= from) && (!to || l.toiOkjNo <= to))
    .map((l) => ({ toiOkjNo: l.toiOkjNo, issuedAt: l.issuedAt, otdkSkYbn: l.otdkSkYbn, otdkSkNm1: l.otdkSkNm1,
      otdkSkTel: l.otdkSkTel, haiSiYmd: l.haiSiYmd }));
}

function remove(nos, user) {
  const removed = [];
  for (const no of (nos || []).map(plainNo)) {
    const i = state.labels.findIndex((l) => l.toiOkjNo === no && l.user === user);
    if (i >= 0) removed.push(Object.assign(state.labels.splice(i, 1)[0], { deletedAt: new Date().toISOString() }));
  }
  state.deleted.push(...removed);
  return removed.map((l) => l.toiOkjNo);
}

function handle(req, res, body, url) {
  const host = (req.headers.host || '').split(':')[0].toLowerCase();
  const sid = cookie(req, 'sagawa_sid');
  const user = sessions.get(sid);
  const get = req.method === 'GET';
  const post = req.method === 'POST';
  const p = url.pathname;
  if (host === 'www.e-service.sagawa-exp.co.jp') {
    if (get && p === '/portal/do/login/show') return html(res, loginPage());
    if (post && p === '/portal/do/login') {
      const f = parseForm(req, body);
      const ok = f.user === USER && f.pass === PASS;
      state.logins.push({ user: f.user, ok, at: new Date().toISOString() });
      if (!ok) return json(res, 401, { ok });
      const id = crypto.randomBytes(16).toString('hex');
      sessions.set(id, f.user);
      return send(res, 200, 'application/json', JSON.stringify({ ok, next: MENU_URL }),
        { 'Set-Cookie': 'sagawa_sid=' + id + '; Domain=sagawa-exp.co.jp; Path=/; HttpOnly' });
    }
    if (get && p === '/portal/do/logout') {
      sessions.delete(sid);
      return send(res, 302, 'text/plain', '', { Location: LOGIN_URL,
        'Set-Cookie': 'sagawa_sid=; Domain=sagawa-exp.co.jp; Path=/; Max-Age=0' });
    }
    return false;
  }
  if (host !== 'e-hiden3.sagawa-exp.co.jp') return false;
  if (get && p.startsWith('/a/nsx/web/')) {
    return user ? html(res, appPage()) : send(res, 302, 'text/plain', '', { Location: LOGIN_URL });
  }
  if (!p.startsWith('/a/nsx/rest/')) return false;
  if (!user) return json(res, 401, { errors: ['login'] });
  if (post && p === DOWNLOAD) return download(req, res, body, user);
  if (get && p === '/a/nsx/rest/tencd') {
    // 配達営業所: 都道府県市区町村の都道府県から引く
    const i = PREFS.findIndex((pref) => (url.searchParams.get('jsy1') || '').startsWith(pref));
    return json(res, 200, { ssanTencd: i < 0 ? '' : String(i + 1).padStart(2, '0') + '0' });
  }
  if (post && p === '/a/nsx/rest/list') return json(res, 200, { rows: list(parseForm(req, body), user) });
  if (post && p === '/a/nsx/rest/delete') return json(res, 200, { deleted: remove(parseForm(req, body).toiOkjNoList, user) });
  return false;
}

// ---- pages (the browser scripts are plain functions, sent as their source) ----

function loginPageScript() {
  window.userLogin2 = function () {
    var x = new XMLHttpRequest();
    x.open('POST', '/portal/do/login');
    x.setRequestHeader('Content-Type', 'application/json');
    x.onload = function () {
      var main = document.getElementById('main');
      if (x.status === 200) {
        // ログイン後のトップ (同じ文書のまま表示する)
        main.innerHTML = '<h1>ようこそ</h1><ul><li><a href="' + JSON.parse(x.responseText).next +
          '">送り状を発行する</a></li><li><a class="svcMenuLogout" href="/portal/do/logout">ログアウト</a></li></ul>';
      } else {
        var err = document.querySelector('.c-error') || main.appendChild(document.createElement('p'));
        err.className = 'c-error';
        err.textContent = 'ログインに失敗しました。お客さまIDまたはパスワードをご確認ください。';
      }
    };
    x.send(JSON.stringify({ user: document.getElementById('user2').value, pass: document.getElementById('pass2').value }));
  };
}

function loginPage() {
  return '<!DOCTYPE html><html lang="ja"><head><meta charset="utf-8"><title>ログイン</title></head><body><div id="main">' +
    '<h1>ログイン</h1><p>お客さまID <input id="user2" autocomplete="off"></p>' +
    '<p>パスワード <input id="pass2" type="password"></p>' +
    '<p><button type="button" class="c-button c-button--login" onclick="userLogin2()">ログイン</button></p>' +
    '</div><script>(' + loginPageScript + ')();</script></body></html>';
}

function appScript() {
  var $id = function (id) { return document.getElementById(id); };
  var show = function (id) {
    ['view-menu', 'view-form', 'view-list', 'popup', 'print-dialog'].forEach(function (v) { $id(v).hidden = v !== id; });
  };
  // Vue のデータの代わり: 値を持ち、入力欄に映し、input イベントで入力欄から読む
  var bind = function (obj, key, id) {
    var input = $id(id), v = '';
    Object.defineProperty(obj, key, { enumerable: true, get: function () { return v; },
      set: function (x) { v = x == null ? '' : String(x); input.value = v; } });
    input.addEventListener('input', function () { v = input.value; });
  };
  var rest = function (method, path, data, done) {
    var x = new XMLHttpRequest();
    x.open(method, '/a/nsx/rest/' + path);
    x.setRequestHeader('Content-Type', 'application/json');
    x.onload = function () { done(JSON.parse(x.responseText)); };
    x.send(data ? JSON.stringify(data) : null);
  };

  // 送り状作成 (.NSIIIM01D01)
  var store = { state: { isTempStopFunctionKeys: false, isProgress: false } };
  var fm = { $store: store, ssanTencd: '', nisugataHinNmData: [{}] };
  fm._self = fm;
  var FIELDS = ['otdkSkYbn', 'otdkSkJsy1', 'otdkSkJsy2', 'otdkSkJsy3', 'otdkSkNm1', 'otdkSkNm2', 'otdkSkTel', 'haiSiYmd',
    'timezoneKbn', 'daibiKin', 'naiSyohizeiGaku', 'kesaiBetuKbn', 'siSeal1', 'siSeal2', 'siSeal3'];
  var IDS = { haiSiYmd: 'picker-siddHai', timezoneKbn: 'select-timezoneSiSelectBox' };
  FIELDS.forEach(function (f) { bind(fm, f, IDS[f] || 'input-' + f); });
  bind(fm.nisugataHinNmData[0], 'nisugata', 'select-nisugata');
  [1, 2, 3].forEach(function (i) { bind(fm.nisugataHinNmData[0], 'hinNm' + i, 'input-hinNm-' + i); });
  document.querySelector('.NSIIIM01D01').__vue__ = fm;
  $id('input-otdkSkJsy1').addEventListener('input', function () { fm.ssanTencd = ''; });
  $id('input-otdkSkJsy1').addEventListener('blur', function () {
    store.state.isProgress = store.state.isTempStopFunctionKeys = true;
    rest('GET', 'tencd?jsy1=' + encodeURIComponent(fm.otdkSkJsy1), null, function (r) {
      fm.ssanTencd = r.ssanTencd;
      $id('ssanTencd').textContent = r.ssanTencd || '該当なし';
      store.state.isProgress = store.state.isTempStopFunctionKeys = false;
    });
  });
  var newForm = function () {
    FIELDS.concat(['nisugata', 'hinNm1', 'hinNm2', 'hinNm3']).forEach(function (f) {
      (f in fm ? fm : fm.nisugataHinNmData[0])[f] = '';
    });
    fm.timezoneKbn = '00';
    fm.kesaiBetuKbn = '0';
    fm.ssanTencd = '';
    $id('ssanTencd').textContent = $id('form-error').textContent = '';
    show('view-form');
  };
  var printLabel = function (test) {
    var d = { ssanTencd: fm.ssanTencd, nisugataHinNmData: [Object.assign({}, fm.nisugataHinNmData[0])] };
    FIELDS.forEach(function (f) { d[f] = fm[f]; });
    if (test) d.test = true;
    var form = document.createElement('form');
    form.method = 'POST';
    form.target = '_blank';
    form.action = '/a/nsx/rest/rdev/service/NSIIIM01B34/directdownload';
    [['jsondata', JSON.stringify(d)], ['wt', Date.now().toString(36) + Math.random().toString(36).slice(2)]]
      .forEach(function (kv) {
        var i = form.appendChild(document.createElement('input'));
        i.type = 'hidden';
        i.name = kv[0];
        i.value = kv[1];
      });
    document.body.appendChild(form);
    form.submit();
    document.body.removeChild(form);
    $id('print-dialog').hidden = true;
  };
  $id('link-hiden').onclick = function () { $id('popup').hidden = false; return false; };
  $id('btn-yoko').onclick = $id('btn-tate').onclick = newForm;
  $id('btn-list').onclick = function () { $id('rows').innerHTML = ''; show('view-list'); };
  $id('btn-form-menu').onclick = $id('btn-list-menu').onclick = function () { show('view-menu'); };
  $id('btn-form-print').onclick = function () {
    var miss = ['otdkSkYbn', 'otdkSkJsy1', 'otdkSkNm1', 'otdkSkTel', 'ssanTencd'].filter(function (f) { return !fm[f]; });
    $id('form-error').textContent = miss.length ? '入力されていない項目があります: ' + miss.join(', ') : '';
    if (!miss.length) $id('print-dialog').hidden = false;
  };
  $id('btn-test-print').onclick = function () { printLabel(true); };
  $id('btn-print').onclick = function () { printLabel(false); };
  $id('btn-print-cancel').onclick = function () { $id('print-dialog').hidden = true; };

  // 送り状印刷一覧 (.NSIIIP01D01)
  var sc = {};
  bind(sc, 'toiOkjNoFrom', 'input-toiOkjNoFrom');
  bind(sc, 'toiOkjNoTo', 'input-toiOkjNoTo');
  sc.hakkoKbn = '0';
  document.querySelector('.NSIIIP01D01').__vue__ = { _data: { bind: { searchCondition: sc } } };
  [].forEach.call(document.querySelectorAll('input[name=hakkoKbn]'), function (r) {
    r.onchange = function () { sc.hakkoKbn = r.value; };
  });
  var selected = {};
  var msgBox = function (text, buttons, onOk) {
    var w = document.body.appendChild(document.createElement('div'));
    w.className = 'el-message-box__wrapper';
    w.innerHTML = '<div class="el-message-box"><div class="el-message-box__content"><div class="el-message-box__message">' +
      '<p></p></div></div><div class="el-message-box__btns"></div></div>';
    w.querySelector('p').textContent = text;
    buttons.forEach(function (label) {
      var b = w.querySelector('.el-message-box__btns').appendChild(document.createElement('button'));
      b.type = 'button';
      b.textContent = label;
      b.onclick = function () {
        document.body.removeChild(w);
        if (label === 'OK' && onOk) onOk();
      };
    });
  };
  var search = function () {
    var tbody = $id('rows');
    tbody.innerHTML = '';
    selected = {};
    rest('POST', 'list', sc, function (r) {
      r.rows.forEach(function (row, n) {
        var tr = tbody.appendChild(document.createElement('tr'));
        [n + 1, '☐', row.issuedAt.slice(0, 10), row.haiSiYmd, row.otdkSkYbn, row.otdkSkNm1, row.otdkSkTel, row.toiOkjNo]
          .forEach(function (v, c) {
            var td = tr.appendChild(document.createElement('td'));
            td.className = 'vxe-body--column';
            td.setAttribute('data-colid', 'col_' + (c + 1));
            td.textContent = v;
          });
        tr.cells[1].onclick = function () {
          selected[row.toiOkjNo] = !selected[row.toiOkjNo];
          this.textContent = selected[row.toiOkjNo] ? '☑' : '☐';
        };
      });
    });
  };
  $id('btn-more').onclick = function () {
    $id('more').hidden = !$id('more').hidden;
    this.textContent = $id('more').hidden ? 'さらに条件を追加' : '閉じる';
  };
  $id('btn-search').onclick = search;
  $id('btn-delete').onclick = function () {
    var nos = Object.keys(selected).filter(function (k) { return selected[k]; });
    if (!nos.length) return msgBox('削除する送り状を選択してください。', ['OK']);
    msgBox('削除してもよろしいですか？', ['キャンセル', 'OK'], function () {
      rest('POST', 'delete', { toiOkjNoList: nos }, function () {
        msgBox('削除が完了しました。印刷済みの送り状は破棄してください。', ['OK'], search);
      });
    });
  };
  show('view-menu');
}

function appPage() {
  const input = (label, id) => '<label>' + label + ' <input id="' + id + '"></label> ';
  const zones = Object.keys(TIMEZONES).map((k) => '<option value="' + k + '">' + (TIMEZONES[k] || '指定なし') + '</option>');
  return '<!DOCTYPE html><html lang="ja"><head><meta charset="utf-8"><title>e飛伝Ⅲ 送り状作成</title></head><body>' +
    '<div id="view-menu"><h1>メニュー</h1><p><a id="link-hiden" href="#">送り状発行（e飛伝Ⅲ）</a></p>' +
    '<p><button type="button" id="btn-list">送り状印刷一覧</button></p><div id="popup">' +
    '<button type="button" class="svcPopupBtn" id="btn-yoko">飛脚宅配便</button> ' +
    '<button type="button" class="svcPopupBtn" id="btn-tate">飛脚宅配便（縦画面）</button></div></div>' +
    '<div id="view-form"><div class="NSIIIM01D01"><h1>送り状作成（飛脚宅配便）</h1>' +
    input('郵便番号', 'input-otdkSkYbn') + input('都道府県市区町村', 'input-otdkSkJsy1') +
    '配達営業所 <span id="ssanTencd"></span><br>' + input('町村名・番地', 'input-otdkSkJsy2') +
    input('建物名・部屋番号', 'input-otdkSkJsy3') + '<br>' + input('名称１', 'input-otdkSkNm1') +
    input('名称２', 'input-otdkSkNm2') + input('電話番号', 'input-otdkSkTel') + '<br>' + input('配達指定日', 'picker-siddHai') +
    '<label>時間帯指定 <select id="select-timezoneSiSelectBox">' + zones.join('') + '</select></label><br>' +
    input('荷姿', 'select-nisugata') + input('品名１', 'input-hinNm-1') + input('品名２', 'input-hinNm-2') +
    input('品名３', 'input-hinNm-3') + '<br>' + input('決済区分', 'input-kesaiBetuKbn') + input('代引金額', 'input-daibiKin') +
    input('内消費税', 'input-naiSyohizeiGaku') + '<br>' + input('シール1', 'input-siSeal1') + input('シール2', 'input-siSeal2') +
    input('シール3', 'input-siSeal3') + '<p id="form-error" class="el-message"></p>' +
    '<footer><button type="button" id="btn-form-menu">メニュー</button> <button type="button" id="btn-form-print">印刷</button>' +
    '</footer></div><div id="print-dialog" class="el-dialog"><p>送り状を印刷します。</p><footer>' +
    '<button type="button" id="btn-test-print">テストプリント</button> <button type="button" id="btn-print">印刷</button> ' +
    '<button type="button" id="btn-print-cancel">キャンセル</button></footer></div></div>' +
    '<div id="view-list"><div class="NSIIIP01D01"><h1>送り状印刷一覧</h1>' +
    '<label class="el-radio"><input type="radio" name="hakkoKbn" value="0" checked><span class="el-radio__label">未発行</span>' +
    '</label> <label class="el-radio"><input type="radio" name="hakkoKbn" value="1"><span class="el-radio__label">発行済</span>' +
    '</label> <button type="button" id="btn-more">さらに条件を追加</button><div id="more" hidden>お問合せ送り状No ' +
    '<input id="input-toiOkjNoFrom"> ～ <input id="input-toiOkjNoTo"></div>' +
    '<p><button type="button" id="btn-search">検索</button> <button type="button" id="btn-delete">削除</button> ' +
    '<button type="button" id="btn-list-menu">メニュー</button></p>' +
    '<table class="vxe-table--body" data-tid="1"><tbody id="rows"></tbody></table></div></div>' +
    '<script>(' + appScript + ')();</script></body></html>';
}

module.exports = { handle, state };
