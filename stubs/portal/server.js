// Stand-in for the carriers' web portals (Sagawa e-service / e飛伝Ⅲ, Yamato B2) and the jQuery CDN
// (ajax.googleapis.com), which cannot be reached from here. The WebView2 stand-in routes those hosts to this
// server (WEBVIEW2_HOST_RULES); it dispatches on the Host header to sagawa.js / yamato.js.
// HTTPS on 127.0.0.1:$PORTAL_HTTPS_PORT (8443, self-signed cert made at start), HTTP on $PORTAL_HTTP_PORT (8080).
// GET /_stub/sagawa and /_stub/yamato answer the state each side holds (for tests), on any host.
'use strict';
const http = require('http');
const https = require('https');
const fs = require('fs');
const os = require('os');
const path = require('path');
const { execFileSync } = require('child_process');

const HTTPS_PORT = parseInt(process.env.PORTAL_HTTPS_PORT || '8443', 10);
const HTTP_PORT = parseInt(process.env.PORTAL_HTTP_PORT || '8080', 10);
const sides = { sagawa: require('./sagawa'), yamato: require('./yamato') };
const JQUERY = path.join(__dirname, '..', '..', 'node_modules', 'jquery', 'dist', 'jquery.min.js');

function handler(req, res) {
  const chunks = [];
  req.on('data', (c) => chunks.push(c));
  req.on('end', () => {
    const body = Buffer.concat(chunks);
    const url = new URL(req.url, 'http://' + (req.headers.host || 'localhost'));
    const host = (req.headers.host || '').split(':')[0].toLowerCase();
    Promise.resolve()
      .then(() => dispatch(req, res, body, url, host))
      .then((done) => {
        if (!done && !res.headersSent) {
          res.writeHead(404, { 'Content-Type': 'text/plain' });
          res.end('not found');
        }
      })
      .catch((e) => {
        console.error(e);
        if (!res.headersSent) res.writeHead(500, { 'Content-Type': 'text/plain' });
        res.end(String(e && e.stack || e));
      });
  });
}

function dispatch(req, res, body, url, host) {
  const m = /^\/_stub\/(sagawa|yamato)$/.exec(url.pathname);
  if (req.method === 'GET' && m) {
    res.writeHead(200, { 'Content-Type': 'application/json; charset=utf-8' });
    res.end(JSON.stringify(sides[m[1]].state));
    return true;
  }
  if (host.endsWith('sagawa-exp.co.jp')) return sides.sagawa.handle(req, res, body, url);
  if (host.endsWith('kuronekoyamato.co.jp')) return sides.yamato.handle(req, res, body, url);
  if (host === 'ajax.googleapis.com' && url.pathname === '/ajax/libs/jquery/2.1.1/jquery.min.js') {
    res.writeHead(200, { 'Content-Type': 'application/javascript', 'Access-Control-Allow-Origin': '*' });
    res.end(fs.readFileSync(JQUERY));
    return true;
  }
  return false;
}

function makeCert() {
  const dir = fs.mkdtempSync(path.join(os.tmpdir(), 'portal-stand-in-'));
  const key = path.join(dir, 'key.pem');
  const cert = path.join(dir, 'cert.pem');
  execFileSync('openssl', ['req', '-x509', '-newkey', 'rsa:2048', '-nodes', '-subj', '/CN=portal-stand-in',
    '-days', '2', '-keyout', key, '-out', cert], { stdio: 'ignore' });
  const pair = { key: fs.readFileSync(key), cert: fs.readFileSync(cert) };
  fs.rmSync(dir, { recursive: true, force: true });
  return pair;
}

let listening = 0;
function up() {
  if (++listening === 2) console.log('portal stand-in listening');
}
https.createServer(makeCert(), handler).listen(HTTPS_PORT, '127.0.0.1', up);
http.createServer(handler).listen(HTTP_PORT, '127.0.0.1', up);
