#!/usr/bin/env python3
"""Stand-in for the outside servers SelviVo calls: an SMTP sink on 127.0.0.1:2525 (mails to $STUB_DIR/mail),
and on 127.0.0.1:5100 reCAPTCHA siteverify and Telegram sendMessage (logged to $STUB_DIR/telegram.log)."""
import email, email.policy, json, os, socketserver, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

STUB_DIR = os.environ.get("STUB_DIR", "/tmp/selvivo-stubs")
os.makedirs(os.path.join(STUB_DIR, "mail"), exist_ok=True)


class SmtpHandler(socketserver.StreamRequestHandler):
    def handle(self):
        self.wfile.write(b"220 stand-in\r\n")
        while line := self.rfile.readline():
            command = line.strip().upper()
            if command == b"DATA":
                self.wfile.write(b"354 end with .\r\n")
                data = b""
                while (chunk := self.rfile.readline()) not in (b".\r\n", b""):
                    data += chunk[1:] if chunk.startswith(b"..") else chunk
                message = email.message_from_bytes(data, policy=email.policy.default)
                with open(os.path.join(STUB_DIR, "mail", f"{time.time_ns()}.eml"), "w") as file:
                    file.write(f"To: {message['To']}\nSubject: {message['Subject']}\n\n{message.get_body(('plain',)).get_content()}")
            self.wfile.write(b"221 bye\r\n" if command == b"QUIT" else b"250 ok\r\n")
            if command == b"QUIT": return


class HttpHandler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode()
        request = json.loads(body) if body.startswith("{") else {k: v[0] for k, v in parse_qs(body).items()}
        if self.path.startswith("/recaptcha/api/siteverify"):
            answer = {"success": request.get("response", "") != ""}
        elif self.path.endswith("/sendMessage"):
            with open(os.path.join(STUB_DIR, "telegram.log"), "a") as file:
                file.write(f"{request.get('chat_id')}\t{request.get('text')}\n")
            answer = {"ok": True, "result": {"message_id": 1, "date": int(time.time()), "chat": {"id": int(request.get("chat_id") or 0), "type": "private"}}}
        else:
            return self.send_error(404)
        data = json.dumps(answer).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


socketserver.ThreadingTCPServer.allow_reuse_address = True
threading.Thread(target=socketserver.ThreadingTCPServer(("127.0.0.1", 2525), SmtpHandler).serve_forever, daemon=True).start()
ThreadingHTTPServer(("127.0.0.1", 5100), HttpHandler).serve_forever()
