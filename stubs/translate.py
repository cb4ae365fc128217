"""Stands in for the translation service (ajax.googleapis.com/ajax/services/language/translate).

GET ...?v=1.0&q=<text>&langpair=<from>|<to> answers the JSON the caller deserializes:
{"responseData": {"translatedText": ...}, "responseDetails": ..., "responseStatus": ...}.
Words are translated one by one through data/translate-<code>.txt, one word list per language
whose lines line up (line n is the same word in every language); other words stay as they are.
"""
import html
import json
import os
import re
from urllib.parse import parse_qs

DATA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "data")


def words(code):
    path = os.path.join(DATA, "translate-" + code + ".txt")
    if not os.path.isfile(path):
        return None
    with open(path, encoding="utf-8") as f:
        return [line.strip() for line in f]


def reply(data, details, status):
    body = {"responseData": data, "responseDetails": details, "responseStatus": status}
    return 200, "application/json; charset=utf-8", json.dumps(body).encode("utf-8")


def handle(url, body):
    query = parse_qs(url.query)
    text = query.get("q", [""])[0]
    pair = query.get("langpair", [""])[0].split("|")
    source = words(pair[0]) if len(pair) == 2 and pair[0].isalpha() else None
    target = words(pair[1]) if len(pair) == 2 and pair[1].isalpha() else None
    if source is None or target is None:
        return reply(None, "invalid translation language pair", 400)
    index = {}
    for i, word in enumerate(source):
        index.setdefault(word.lower(), i)
    out = []
    for part in re.findall(r"\w+|\W+", text):
        i = index.get(part.lower())
        if i is None or i >= len(target):
            out.append(part)
        else:
            out.append(target[i].capitalize() if part[0].isupper() else target[i])
    # The service sent HTML-escaped text; the caller decodes it.
    return reply({"translatedText": html.escape("".join(out))}, None, 200)
