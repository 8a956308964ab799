#!/usr/bin/env python3
"""Stand-in for the PDFO registration server, which can't be reached from here.

Usage: pdfo_server.py PORT PASSWORD DATA_FILE
Listens on 127.0.0.1:PORT (0 picks a free port) and prints the port it listens on.
A POST to serverMain_loginAndInsertHensei.php with the right password appends the entry
(never the password) to DATA_FILE as one JSON line; a wrong password stores nothing."""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs

PATH = "/userPhp/serverMain_loginAndInsertHensei.php"
FIELDS = ("henseiLink", "dungeonName", "useChar", "remarks")


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        if self.path != PATH:
            self.send_error(404)
            return
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode("utf-8")
        form = {k: v[0] for k, v in parse_qs(body, keep_blank_values=True).items()}
        if form.get("password") != PASSWORD:
            reply = {"resultCode": "1", "resultMsg": "ログインに失敗しました。", "errMsg": "パスワードが違います。\n再入力してください。"}
        else:
            with open(DATA_FILE, "a", encoding="utf-8") as f:
                f.write(json.dumps({k: form.get(k, "") for k in FIELDS}, ensure_ascii=False) + "\n")
            reply = {"resultCode": "0", "resultMsg": "編成を登録しました。", "errMsg": ""}
        data = json.dumps(reply).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    PASSWORD, DATA_FILE = sys.argv[2], sys.argv[3]
    server = HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    print(server.server_address[1], flush=True)
    server.serve_forever()
