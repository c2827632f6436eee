#!/usr/bin/env python3
"""Stand-in for the outside servers SelviVo talks to, which can't be had here (Python 3 standard library only).
SMTP sink on 127.0.0.1:2525: each mail, decoded, to $STUB_DIR/mail/<time>.eml ("To:", "Subject:", blank line, body).
HTTP on 127.0.0.1:5100: POST /recaptcha/api/siteverify answers success when `response` is non-empty;
POST /bot<token>/sendMessage appends "<chat_id>\t<text>" to $STUB_DIR/telegram.log and answers a Message.
"""
import email, email.policy, json, os, socketserver, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

STUB_DIR = os.environ.get("STUB_DIR", "/tmp/selvivo-stubs")
os.makedirs(os.path.join(STUB_DIR, "mail"), exist_ok=True)


class SmtpHandler(socketserver.StreamRequestHandler):
    def reply(self, line):
        self.wfile.write((line + "\r\n").encode())

    def handle(self):
        self.reply("220 localhost stand-in SMTP")
        while line := self.rfile.readline():
            command = line.decode(errors="replace").strip().upper()
            if command.startswith("EHLO") or command.startswith("HELO"):
                self.reply("250 localhost")
            elif command == "DATA":
                self.reply("354 end with <CRLF>.<CRLF>")
                data = b""
                while (chunk := self.rfile.readline()) not in (b".\r\n", b".\n", b""):
                    data += chunk[1:] if chunk.startswith(b"..") else chunk
                self.save(data)
                self.reply("250 queued")
            elif command == "QUIT":
                self.reply("221 bye")
                return
            else:
                self.reply("250 ok")

    def save(self, data):
        message = email.message_from_bytes(data, policy=email.policy.default)
        body = message.get_body(("plain",)).get_content()
        text = f"To: {message['To']}\nSubject: {message['Subject']}\n\n{body}"
        with open(os.path.join(STUB_DIR, "mail", f"{time.time_ns()}.eml"), "w") as file:
            file.write(text)


class HttpHandler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode()
        if self.path.startswith("/recaptcha/api/siteverify"):
            response = parse_qs(body).get("response", [""])[0]
            self.answer({"success": response != ""})
        elif self.path.startswith("/bot") and self.path.endswith("/sendMessage"):
            request = json.loads(body) if body.startswith("{") else {k: v[0] for k, v in parse_qs(body).items()}
            with open(os.path.join(STUB_DIR, "telegram.log"), "a") as file:
                file.write(f"{request.get('chat_id')}\t{request.get('text')}\n")
            chat_id = int(request.get("chat_id") or 0)
            self.answer({"ok": True, "result": {"message_id": 1, "date": int(time.time()),
                                                "chat": {"id": chat_id, "type": "private"}, "text": request.get("text")}})
        else:
            self.send_error(404)

    def answer(self, payload):
        data = json.dumps(payload).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    smtp = socketserver.ThreadingTCPServer(("127.0.0.1", 2525), SmtpHandler)
    threading.Thread(target=smtp.serve_forever, daemon=True).start()
    ThreadingHTTPServer(("127.0.0.1", 5100), HttpHandler).serve_forever()
