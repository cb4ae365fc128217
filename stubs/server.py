#!/usr/bin/env python3
"""Stand-in for the outside web hosts the program talks to, which cannot be reached here.

It runs as the program's HTTP proxy (http_proxy=http://127.0.0.1:PORT), so each request line
carries the absolute URL and the host name picks the stand-in:

  roomlist.example  the room list that web (HTML5) chat clients pick rooms from. A POST to
                    /ibot.aspx (local, port, name, topic) lists that room: rooms.txt in the
                    current folder keeps one tab-separated line per listed room (address, port,
                    name, topic), a room posting again replaces its line. The answer is the
                    number of rooms listed.

Usage: server.py PORT   (data files are kept in the current folder)
"""
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

ROOMS = "rooms.txt"


def roomlist(handler, url, body):
    if handler.command != "POST" or url.path != "/ibot.aspx":
        return 404, "no such page"
    form = {k: v[0] for k, v in parse_qs(body.decode("utf-8"), keep_blank_values=True).items()}
    address = handler.client_address[0]
    room = [address, form.get("port", ""), form.get("name", ""), form.get("topic", "")]
    room = [x.replace("\t", " ").replace("\n", " ") for x in room]
    try:
        with open(ROOMS, encoding="utf-8") as f:
            rooms = [line.rstrip("\n").split("\t") for line in f if line.strip()]
    except FileNotFoundError:
        rooms = []
    rooms = [r for r in rooms if r[:2] != room[:2]] + [room]
    with open(ROOMS, "w", encoding="utf-8") as f:
        f.writelines("\t".join(r) + "\n" for r in rooms)
    return 200, str(len(rooms))


HOSTS = {"roomlist.example": roomlist}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def handle_any(self):
        url = urlsplit(self.path)
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        host = HOSTS.get(url.hostname or self.headers.get("Host", "").split(":")[0])
        status, text = host(self, url, body) if host else (502, "unknown host")
        data = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    do_GET = do_POST = handle_any


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
