// Stand-in for Yamato's business member site and its B2 label service (*.kuronekoyamato.co.jp), which cannot be
// reached from here. Serves only what YamatoLoginLogic and FrmYamatoB2Wb touch: login (PORTAL_YAMATO_USER /
// PORTAL_YAMATO_PASS, cookie session), the B2 menu, the input form (save or issue), the print step with the label
// PDF (one page per label, number as ####-####-####) and the search of saved shipments by date.
'use strict';
const crypto = require('crypto');
const { PDFDocument, StandardFonts } = require('pdf-lib');

const USER = process.env.PORTAL_YAMATO_USER || 'test-user';
const PASS = process.env.PORTAL_YAMATO_PASS || 'test-pass';

// What the portal received and holds (GET /_stub/yamato).
const state = {
  logins: [],  // { login_id, ok }
  saved: [],   // shipments saved for later issue, until they are issued
  issued: [],  // issued labels: the shipment as received plus tracking_no, issued_at, from_saved
  prints: [],  // label PDFs made: { print_id, tracking_nos, positions, multi_paper_flg }
};
const sessions = new Set();
const print_jobs = new Map(); // print_id -> shipments in label order
let seq = 0;

const SERVICE = { '0': 'HATSUBARAI', '2': 'COLLECT', '7': 'NEKOPOS' };
const SI0074 = '入力内容で送り状情報を保存します。よろしいですか？';

function today() {
  const d = new Date();
  return d.getFullYear() + '/' + String(d.getMonth() + 1).padStart(2, '0') + '/' + String(d.getDate()).padStart(2, '0');
}

// yyyy/M/d with any separator -> yyyy/MM/dd, or null.
function normDate(s) {
  const m = /^\s*(\d{4})\D(\d{1,2})\D(\d{1,2})\s*$/.exec(s || '');
  return m ? m[1] + '/' + m[2].padStart(2, '0') + '/' + m[3].padStart(2, '0') : null;
}

// 11 random digits and a check digit (the first eleven modulo 7), never one already issued.
function newTrackingNo() {
  for (;;) {
    let n = String(crypto.randomInt(1, 10));
    while (n.length < 11) n += String(crypto.randomInt(0, 10));
    n += String(Number(BigInt(n) % 7n));
    if (!state.issued.some((s) => s.tracking_no === n)) return n;
  }
}

function esc(s) {
  return String(s).replace(/[&<>"']/g, (c) => '&#' + c.charCodeAt(0) + ';');
}

function send(res, code, type, body, headers) {
  res.writeHead(code, Object.assign({ 'Content-Type': type, 'Cache-Control': 'no-store' }, headers || {}));
  res.end(body);
  return true;
}
const html = (res, body, headers) => send(res, 200, 'text/html; charset=utf-8', body, headers);
const json = (res, obj) => send(res, 200, 'application/json; charset=utf-8', JSON.stringify(obj));
const redirect = (res, to, headers) => send(res, 302, 'text/plain', '', Object.assign({ Location: to }, headers || {}));

function page(title, body, script) {
  return `<!DOCTYPE html><html><head><meta charset="utf-8"><title>${title}</title>
<script src="https://ajax.googleapis.com/ajax/libs/jquery/2.1.1/jquery.min.js"></script>
<script>
var guardFlg = false;
var SI0074 = '${SI0074}';
function openFancybox(url){
  $('.fancybox-wrap').remove();
  $('body').append('<div class="fancybox-wrap"><iframe class="fancybox-iframe" src="' + url + '"></iframe></div>');
}
function fancyBoxPrint(url){ openFancybox(url); }
function post(url, data){
  guardFlg = true;
  $('#input_error_msg').hide();
  return fetch(url, { method: 'POST', body: new URLSearchParams(data) })
    .then(function(r){ return r.json(); })
    .then(function(ret){
      if (!ret.ok) { $('#input_error_msg').text(ret.errors.join(' / ')).show(); }
      guardFlg = false;
      return ret;
    });
}
function showPrint(print_id){
  var h = '<div id="print_area"><p>ネコポス印字開始位置</p>';
  for (var i = 1; i <= 6; i++) h += '<label><input type="checkbox" id="neko_check' + i + '" checked>' + i + '</label>';
  h += '<p><label><input type="radio" name="multi_paper_flg" value="0" checked>1枚1件</label>' +
       '<label><input type="radio" name="multi_paper_flg" value="1">A4マルチ</label></p>' +
       '<button type="button" id="start_print">印刷内容の確認へ</button></div>';
  $('#print_area').remove();
  $('body').append(h);
  $('#start_print').on('click', function(){
    var pos = [];
    for (var i = 1; i <= 6; i++) if (document.getElementById('neko_check' + i).checked) pos.push(i);
    fancyBoxPrint('/b2/label.pdf?print_id=' + print_id + '&positions=' + pos.join(',') +
      '&multi_paper_flg=' + $("input[name='multi_paper_flg']:checked").val());
  });
}
</script></head><body><h1>${title}</h1>${body}
<div id="input_error_msg" style="display:none"></div>
<script>${script || ''}</script></body></html>`;
}

function loginPage(error) {
  return page('ログイン', `${error ? '<p class="error">ログインIDまたはパスワードが違います。</p>' : ''}
<form method="post" action="/login">
<input id="login_id" name="login_id"> <input id="login_pass" name="login_pass" type="password">
<button id="login_btn" type="submit">ログイン</button></form>`);
}

const menuPage = () => page('B2 メニュー', `<ul>
<li><a id="single_issue_reg" href="/b2/single_issue">1件ずつ発行</a></li>
<li><a id="save_issue_search" href="/b2/saved">保存分の発行</a></li></ul>`);

function field(label, attrs) {
  return `<p><label>${label} <input ${attrs}></label></p>`;
}

function inputPage() {
  const times = [['0000', '指定なし'], ['0812', '午前中'], ['1416', '14-16時'], ['1618', '16-18時'],
    ['1820', '18-20時'], ['1921', '19-21時']];
  return page('送り状発行', `<form id="shipment_form" onsubmit="return false">
<p><label><input type="radio" name="serviceType" value="0" checked>発払い</label>
<label><input type="radio" name="serviceType" value="2">コレクト</label>
<label><input type="radio" name="serviceType" value="7">ネコポス</label></p>
${field('出荷予定日', `id="shipment_date" name="shipment_date" value="${today()}"`)}
<p>お届け予定日 <select id="select_delivery_date" name="select_delivery_date"><option value="0">指定なし</option><option value="1">指定あり</option></select>
<input id="text_delivery_date" name="delivery_date" disabled></p>
<p>配達時間帯 <select id="select_delivery_time" name="delivery_time">${times.map((t) => `<option value="${t[0]}">${t[1]}</option>`).join('')}</select></p>
${field('コレクト代金引換額', 'id="amount1" name="amount"')}${field('内消費税額等', 'id="tax_amount" name="tax_amount"')}
<h2>お届け先</h2>
${field('電話番号', 'id="consignee_telephone" name="consignee_telephone"')}${field('郵便番号', 'id="consignee_zip_code" name="consignee_zip_code"')}
${field('都道府県', 'id="shipment_titleconsignee_address1" name="consignee_address1"')}${field('市区郡町村', 'id="consignee_address02" name="consignee_address2"')}
${field('町・番地', 'id="consignee_address03" name="consignee_address3"')}${field('建物名', 'id="consignee_address04" name="consignee_address4"')}
${field('お届け先名', 'data-key="shipment.consignee_name" name="consignee_name"')}${field('お届け先名カナ', 'data-key="shipment.consignee_name_kana" name="consignee_name_kana"')}
${field('会社・部門', 'data-key="shipment.consignee_department1" name="consignee_department1"')}
<h2>ご依頼主</h2>
${field('電話番号', 'id="shipper_telephone" name="shipper_telephone"')}${field('郵便番号', 'id="shipper_zip_code" name="shipper_zip_code"')}
${field('都道府県', 'id="shipment_titleshipper_address1" name="shipper_address1"')}${field('市区郡町村', 'id="shipper_address2" name="shipper_address2"')}
${field('町・番地', 'id="shipper_address3" name="shipper_address3"')}${field('建物名', 'data-key="shipment.shipper_address4" name="shipper_address4"')}
${field('ご依頼主名', 'data-key="shipment.shipper_name" name="shipper_name"')}${field('ご依頼主名カナ', 'data-key="shipment.shipper_name_kana" name="shipper_name_kana"')}
<h2>品名・荷扱い・記事</h2>
${field('品名', 'id="item_name1" name="item_name1"')}${field('荷扱い', 'id="shipment_titlehandling_information1" name="handling_information1"')}
${field('記事', 'data-key="shipment.note" name="note"')}
<div id="close-option"><a href="javascript:void(0)">オプション</a></div>
<div id="option-detail" style="display:none">
${field('検索キータイトル1', 'name="search_key_title1"')}${field('検索キー1', 'name="search_key1"')}</div>
<button type="button" id="comp_shipment_btn">保存</button> <button type="button" id="confirm_issue_btn">発行</button>
</form>`, `
$('#select_delivery_date').on('change', function(){ $('#text_delivery_date').prop('disabled', this.value != '1'); });
$('#close-option a').on('click', function(){ $('#option-detail').toggle(); });
function formData(){ return new FormData(document.getElementById('shipment_form')); }
$('#comp_shipment_btn').on('click', function(){
  if (!confirm(SI0074)) return;
  post('/b2/api/save', formData()).then(function(ret){ if (ret.ok) openFancybox('/b2/save_complete?id=' + ret.id); });
});
$('#confirm_issue_btn').on('click', function(){
  post('/b2/api/issue', formData()).then(function(ret){ if (ret.ok) showPrint(ret.print_id); });
});`);
}

const savedPage = () => page('保存分の発行', `
<p>出荷予定日 <input id="shipment_from" value="${today()}"> から <button type="button" id="Search">検索</button></p>
<div id="dataList">出荷予定日を入れて検索してください。</div>
<button type="button" id="confirm_issue_btn">発行</button>`, `
var searchArray = { feed: { entry: [] } };
var grid = {
  setSelectedRows: function(rows){
    $('.data_check').each(function(i){ this.checked = rows.indexOf(i) >= 0; });
  }
};
$('#Search').on('click', function(){
  guardFlg = true;
  fetch('/b2/api/saved?shipment_from=' + encodeURIComponent($('#shipment_from').val()))
    .then(function(r){ return r.json(); })
    .then(function(ret){
      searchArray = ret;
      var list = $('#dataList').empty();
      if (ret.feed.entry.length == 0) list.text('該当する送り状はありません。');
      ret.feed.entry.forEach(function(e){
        $('<div>').append($('<input type="checkbox" class="data_check">'))
          .append($('<span>').text(' ' + e.shipment.shipment_date + ' ' + e.shipment.search_key1 + ' ' + e.shipment.consignee_name))
          .appendTo(list);
      });
      guardFlg = false;
    });
});
$('#confirm_issue_btn').on('click', function(){
  var ids = [];
  $('.data_check').each(function(i){ if (this.checked) ids.push(searchArray.feed.entry[i].id); });
  post('/b2/api/issue_saved', { ids: ids.join(',') }).then(function(ret){ if (ret.ok) showPrint(ret.print_id); });
});`);

// The shipment as the input form sent it.
function readShipment(f) {
  const g = (k) => (f.get(k) || '').trim();
  const s = {
    service_type: g('serviceType'), shipment_date: normDate(g('shipment_date')) || today(),
    delivery_date: g('select_delivery_date') === '1' ? g('delivery_date') : '', delivery_time: g('delivery_time'),
    amount: g('amount'), tax_amount: g('tax_amount'),
    item_name1: g('item_name1'), handling_information1: g('handling_information1'), note: g('note'),
    search_key_title1: g('search_key_title1'), search_key1: g('search_key1'),
  };
  for (const who of ['consignee', 'shipper']) {
    for (const k of ['telephone', 'zip_code', 'address1', 'address2', 'address3', 'address4', 'name', 'name_kana']) {
      s[who + '_' + k] = g(who + '_' + k);
    }
  }
  s.consignee_department1 = g('consignee_department1');
  return s;
}

function check(s) {
  const e = [];
  if (!SERVICE[s.service_type]) e.push('送り状種類を選択してください');
  for (const [k, label] of [['consignee_name', 'お届け先名'], ['consignee_telephone', 'お届け先電話番号'],
    ['consignee_zip_code', 'お届け先郵便番号'], ['consignee_address1', 'お届け先住所'], ['shipper_name', 'ご依頼主名'],
    ['shipper_telephone', 'ご依頼主電話番号']]) {
    if (!s[k]) e.push(label + 'を入力してください');
  }
  if (s.delivery_date && !normDate(s.delivery_date)) e.push('お届け予定日が正しくありません');
  if (s.delivery_date) s.delivery_date = normDate(s.delivery_date) || s.delivery_date;
  if (s.service_type === '2') {
    if (!/^\d+$/.test(s.amount) || Number(s.amount) <= 0) e.push('コレクト代金引換額を入力してください');
    else if (!/^\d+$/.test(s.tax_amount) || Number(s.tax_amount) > Number(s.amount)) e.push('内消費税額等が正しくありません');
  }
  return e;
}

function issue(shipments, from_saved) {
  const print_id = crypto.randomBytes(8).toString('hex');
  const labels = shipments.map((s) => {
    const label = Object.assign({}, s, { tracking_no: newTrackingNo(), issued_at: new Date().toISOString(), from_saved });
    state.issued.push(label);
    return label;
  });
  print_jobs.set(print_id, labels);
  return print_id;
}

const ascii = (v) => String(v || '').replace(/[^\x20-\x7e]/g, '');
const digits = (v) => String(v || '').replace(/\D/g, '');

// One page per label, each line its own drawText. Nekopos labels go to the checked sheet positions
// (2 x 3 on A4) in turn; other labels use an A4 page with multi_paper_flg 1, else a 4 x 6 inch page.
async function labelPdf(labels, positions, multi) {
  const doc = await PDFDocument.create();
  const font = await doc.embedFont(StandardFonts.Helvetica);
  labels.forEach((l, i) => {
    const neko = l.service_type === '7';
    const pos = neko ? positions[i % positions.length] : 0;
    const p = doc.addPage(neko || multi === '1' ? [595, 842] : [288, 432]);
    const x = neko ? 20 + ((pos - 1) % 2) * 290 : 20;
    let y = p.getHeight() - 40 - (neko ? Math.floor((pos - 1) / 2) * 270 : 0);
    const n = l.tracking_no;
    const lines = [
      'YAMATO B2 ' + SERVICE[l.service_type] + (neko ? ' POSITION ' + pos : ''),
      n.slice(0, 4) + '-' + n.slice(4, 8) + '-' + n.slice(8),
      'ORDER ' + ascii(l.search_key1),
      'SHIP ' + l.shipment_date,
      'DELIVERY ' + (ascii(l.delivery_date) || '-') + ' TIME ' + ascii(l.delivery_time || '-'),
      'TO ' + ascii(l.consignee_zip_code) + ' TEL ' + digits(l.consignee_telephone),
      'FROM ' + ascii(l.shipper_zip_code) + ' TEL ' + digits(l.shipper_telephone),
    ];
    if (l.service_type === '2') lines.push('COLLECT ' + l.amount + ' TAX ' + l.tax_amount);
    for (const t of lines) {
      p.drawText(t, { x, y, size: 11, font });
      y -= 18;
    }
  });
  return Buffer.from(await doc.save());
}

function sessionOf(req) {
  const m = /(?:^|;\s*)b2sid=([0-9a-f]+)/.exec(req.headers.cookie || '');
  return m && sessions.has(m[1]) ? m[1] : null;
}

async function handle(req, res, body, url) {
  const p = url.pathname;
  const form = new URLSearchParams(body.toString('utf8'));
  if (p === '/' && req.method === 'GET') {
    if (!sessionOf(req)) return html(res, loginPage(url.searchParams.get('error')));
    return html(res, page('マイページ', '<a id="b2_link" href="/b2/menu">送り状発行システムB2クラウド</a>'));
  }
  if (p === '/login' && req.method === 'POST') {
    const ok = form.get('login_id') === USER && form.get('login_pass') === PASS;
    state.logins.push({ login_id: form.get('login_id'), ok });
    if (!ok) return redirect(res, '/?error=1');
    const sid = crypto.randomBytes(16).toString('hex');
    sessions.add(sid);
    return redirect(res, '/', { 'Set-Cookie': `b2sid=${sid}; Path=/; HttpOnly` });
  }
  if (!p.startsWith('/b2/')) return false;
  if (!sessionOf(req)) {
    return p.startsWith('/b2/api/') ? json(res, { ok: false, errors: ['ログインしてください'] }) : redirect(res, '/');
  }

  if (p === '/b2/menu') return html(res, menuPage());
  if (p === '/b2/single_issue') return html(res, inputPage());
  if (p === '/b2/saved') return html(res, savedPage());
  if (p === '/b2/api/save' || p === '/b2/api/issue') {
    const s = readShipment(form);
    const errors = check(s);
    if (errors.length) return json(res, { ok: false, errors });
    if (p === '/b2/api/issue') return json(res, { ok: true, print_id: issue([s], false) });
    s.id = 'S' + String(++seq).padStart(6, '0');
    s.saved_at = new Date().toISOString();
    state.saved.push(s);
    return json(res, { ok: true, id: s.id });
  }
  if (p === '/b2/save_complete') {
    const s = state.saved.find((x) => x.id === url.searchParams.get('id'));
    if (!s) return html(res, page('エラー', '<p>送り状情報がありません。</p>'));
    return html(res, page('送り状情報登録完了', `<p>${esc(s.search_key1)} ${esc(s.consignee_name)} を保存しました。</p>`));
  }
  if (p === '/b2/api/saved') {
    const from = normDate(url.searchParams.get('shipment_from') || '');
    const hits = state.saved.filter((s) => !from || s.shipment_date >= from);
    return json(res, { feed: { entry: hits.map((s) => ({ id: s.id, shipment: s })) } });
  }
  if (p === '/b2/api/issue_saved') {
    const ids = (form.get('ids') || '').split(',').filter(Boolean);
    const picked = ids.map((id) => state.saved.find((s) => s.id === id));
    if (!picked.length || picked.includes(undefined)) return json(res, { ok: false, errors: ['発行する送り状を選択してください'] });
    state.saved = state.saved.filter((s) => !ids.includes(s.id));
    return json(res, { ok: true, print_id: issue(picked.map(({ id, saved_at, ...s }) => s), true) });
  }
  if (p === '/b2/label.pdf') {
    const print_id = url.searchParams.get('print_id');
    const labels = print_jobs.get(print_id);
    if (!labels) return send(res, 404, 'text/plain', 'no such print');
    const positions = (url.searchParams.get('positions') || '').split(',').map(Number).filter((n) => n >= 1 && n <= 6);
    const multi = url.searchParams.get('multi_paper_flg') || '0';
    state.prints.push({ print_id, tracking_nos: labels.map((l) => l.tracking_no), positions, multi_paper_flg: multi });
    return send(res, 200, 'application/pdf', await labelPdf(labels, positions.length ? positions : [1], multi));
  }
  return false;
}

module.exports = { handle, state };
