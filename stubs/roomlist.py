"""Stands in for the room list that web (HTML5) chat clients pick rooms from (roomlist.example).

A POST to /ibot.aspx (local, port, name, topic) lists that room: rooms.txt in the current folder
keeps one tab-separated line per listed room (local, port, name, topic); a room posting again
replaces its line. The answer is the number of rooms listed.
"""
from urllib.parse import parse_qs

ROOMS = "rooms.txt"


def handle(url, body):
    if url.path != "/ibot.aspx" or not body:
        return 404, "text/plain", b"no such page"
    form = {k: v[0] for k, v in parse_qs(body.decode("utf-8"), keep_blank_values=True).items()}
    room = [form.get(k, "").replace("\t", " ").replace("\n", " ") for k in ("local", "port", "name", "topic")]
    try:
        with open(ROOMS, encoding="utf-8") as f:
            rooms = [line.rstrip("\n").split("\t") for line in f if line.strip()]
    except FileNotFoundError:
        rooms = []
    rooms = [r for r in rooms if r[:2] != room[:2]] + [room]
    with open(ROOMS, "w", encoding="utf-8") as f:
        f.writelines("\t".join(r) + "\n" for r in rooms)
    return 200, "text/plain", str(len(rooms)).encode()
