"""Stands in for the script site live.js uses (chatrooms.example/livescript/callisto.aspx).

live.js is the script the Scripting tab writes. The site answers from the folder of scripts
data/livescript/: one folder per script, holding the script file of its name, any include files
(*.js) and a data/ folder of data files. Lines end with CRLF, as live.js splits them.
  action=list                          the script names, one a line
  action=files&name=S                  "script:F" for S's includes and then S itself, then
                                       "data:F" for each data file, the order live.js fetches them
  action=download&script=S&name=F      the file, from S's folder or its data/
An unknown script or file gets 404, which live.js reports as unable to download.
"""
import os
from urllib.parse import parse_qs

SCRIPTS = os.path.join(os.path.dirname(os.path.abspath(__file__)), "data", "livescript")


def lines(items):
    return 200, "text/plain; charset=utf-8", "\r\n".join(items).encode("utf-8")


def handle(url, body):
    query = {k: v[0] for k, v in parse_qs(url.query).items()}
    action, name = query.get("action"), query.get("name", "")
    script = query.get("script", name)
    folder = os.path.join(SCRIPTS, script)
    if url.path != "/livescript/callisto.aspx" or any(x in script + name for x in ("/", "\\", "..")):
        return 404, "text/plain", b""
    if action == "list":
        return lines(sorted(os.listdir(SCRIPTS)))
    if action == "files" and script and os.path.isdir(folder):
        includes = sorted(f for f in os.listdir(folder) if f.endswith(".js") and f != script)
        data = sorted(os.listdir(os.path.join(folder, "data"))) if os.path.isdir(os.path.join(folder, "data")) else []
        return lines(["script:" + f for f in includes + [script]] + ["data:" + f for f in data])
    if action == "download" and script and name:
        for path in (os.path.join(folder, name), os.path.join(folder, "data", name)):
            if os.path.isfile(path):
                with open(path, "rb") as f:
                    return 200, "text/plain; charset=utf-8", f.read()
    return 404, "text/plain", b""
