#!/usr/bin/env python3
"""STAND-IN for the shop's mail server: a small SMTP receiver on this machine. It accepts every
message and writes it, as sent, to FOLDER/<n>.eml, where a person (or a test) can read it.
Usage: receptor.py HOST PORT FOLDER"""
import os, socketserver, sys, time

HOST, PORT, FOLDER = sys.argv[1], int(sys.argv[2]), sys.argv[3]
os.makedirs(FOLDER, exist_ok=True)


class Sessao(socketserver.StreamRequestHandler):
    def responder(self, linha):
        self.wfile.write((linha + "\r\n").encode())

    def handle(self):
        self.responder("220 localhost SMTP receiver")
        remetente, destinos = None, []
        while True:
            linha = self.rfile.readline()
            if not linha:
                return
            comando = linha.decode("utf-8", "replace").strip()
            verbo = comando[:4].upper()
            if verbo in ("HELO", "EHLO"):
                self.responder("250 localhost")
            elif comando.upper().startswith("MAIL FROM:"):
                remetente, destinos = comando[10:].strip(), []
                self.responder("250 OK")
            elif comando.upper().startswith("RCPT TO:"):
                destinos.append(comando[8:].strip())
                self.responder("250 OK")
            elif verbo == "DATA":
                self.responder("354 End data with <CR><LF>.<CR><LF>")
                corpo = []
                while True:
                    l = self.rfile.readline()
                    if not l or l in (b".\r\n", b".\n"):
                        break
                    corpo.append(l[1:] if l.startswith(b"..") else l)
                nome = os.path.join(FOLDER, "%d-%d.eml" % (time.time() * 1000, os.getpid()))
                with open(nome, "wb") as f:
                    f.write(("X-Envelope-From: %s\r\nX-Envelope-To: %s\r\n" % (remetente, ", ".join(destinos))).encode())
                    f.writelines(corpo)
                self.responder("250 OK queued")
            elif verbo == "RSET":
                remetente, destinos = None, []
                self.responder("250 OK")
            elif verbo == "NOOP":
                self.responder("250 OK")
            elif verbo == "QUIT":
                self.responder("221 Bye")
                return
            else:
                self.responder("502 Command not implemented")


class Servidor(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


Servidor((HOST, PORT), Sessao).serve_forever()
