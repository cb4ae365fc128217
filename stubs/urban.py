"""Stands in for the slang dictionary (www.urbandictionary.com/iphone/search/define?term=<word>).

Answers the JSON the caller deserializes: total, pages, result_type, has_related_words and a
list of entries (thumbs_up, defid, definition, thumbs_down, word, current_vote, example,
permalink), taken from data/urban.txt: one entry a line, "word<TAB>definition<TAB>example".
An entry whose example is empty is sent with a null example. An unknown word gets an empty list,
which the caller prints as not found.
"""
import json
import os
from urllib.parse import parse_qs, quote

DATA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "data", "urban.txt")


def handle(url, body):
    term = parse_qs(url.query).get("term", [""])[0].strip()
    entries = []
    with open(DATA, encoding="utf-8") as f:
        for number, line in enumerate(f, 1):
            fields = line.rstrip("\n").split("\t")
            if len(fields) == 3 and fields[0].lower() == term.lower():
                entries.append({"thumbs_up": 0, "defid": number, "definition": fields[1], "thumbs_down": 0,
                                "word": fields[0], "current_vote": "", "example": fields[2] or None,
                                "permalink": "http://www.urbandictionary.com/define.php?term=" + quote(fields[0])})
    reply = {"total": len(entries), "pages": 1 if entries else 0,
             "result_type": "exact" if entries else "no_results", "has_related_words": False,
             "list": entries}
    return 200, "application/json; charset=utf-8", json.dumps(reply).encode("utf-8")
