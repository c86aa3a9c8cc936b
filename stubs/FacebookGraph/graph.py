#!/usr/bin/env python3
"""STAND-IN for the Facebook Graph endpoint that LoginController.autenticarFB asks: it answers
GET /me?fields=...&access_token=T with the user fields of the accounts listed in usuarios.json
(token -> fields), and a Graph-style error (HTTP 400) for an unknown token. Sign-in services are
not rebuilt: this only lets the project's own sign-in code run here.
Usage: graph.py HOST PORT"""
import json, os, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

HOST, PORT = sys.argv[1], int(sys.argv[2])
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "usuarios.json"), encoding="utf-8") as f:
    USUARIOS = json.load(f)


class Graph(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        consulta = parse_qs(url.query)
        usuario = USUARIOS.get(consulta.get("access_token", [""])[0])
        if url.path != "/me" or usuario is None:
            status, corpo = 400, {"error": {"message": "Invalid OAuth access token.", "type": "OAuthException", "code": 190}}
        else:
            campos = consulta.get("fields", [""])[0].split(",")
            status, corpo = 200, dict({"id": usuario["id"]}, **{c: usuario[c] for c in campos if c in usuario})
        dados = json.dumps(corpo).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=UTF-8")
        self.send_header("Content-Length", str(len(dados)))
        self.end_headers()
        self.wfile.write(dados)

    def log_message(self, *args):
        pass


ThreadingHTTPServer((HOST, PORT), Graph).serve_forever()
