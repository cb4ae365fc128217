#!/usr/bin/env python3
"""Local stand-ins for the outside web services the program calls, which cannot be reached here.

Run as `python3 stubs/stubs.py PORT` (0 picks a free port); it prints the port it listens on.
It serves as an HTTP proxy: with http_proxy=http://127.0.0.1:PORT, Mono's WebRequest sends
"GET http://host/path?query HTTP/1.1" here, and the target host picks the stand-in in HANDLERS.
"""
import sys
sys.dont_write_bytecode = True  # keep stubs/ free of __pycache__
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

import define
import iptrace
import livescript
import roomlist
import translate
import urban

# Target host -> handler(url, body) returning (status, content type, body bytes).
HANDLERS = {
    "ajax.googleapis.com": translate.handle,
    "www.urbandictionary.com": urban.handle,
    "www.thefreedictionary.com": define.handle,
    "trace.example": iptrace.handle,
    "roomlist.example": roomlist.handle,
    "chatrooms.example": livescript.handle,
}


class Proxy(BaseHTTPRequestHandler):
    def answer(self, body):
        path = self.path if "://" in self.path else "http://" + self.headers.get("Host", "") + self.path
        url = urlsplit(path)
        handler = HANDLERS.get(url.hostname)
        if handler is None:
            status, ctype, data = 502, "text/plain", ("no stand-in for " + str(url.hostname)).encode()
        else:
            status, ctype, data = handler(url, body)
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        self.answer(b"")

    def do_POST(self):
        self.answer(self.rfile.read(int(self.headers.get("Content-Length", 0))))


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Proxy)
    print(server.server_address[1], flush=True)
    server.serve_forever()
