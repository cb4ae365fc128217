"""Stands in for the dictionary page (www.thefreedictionary.com/<word>).

Answers an HTML page laid out as the caller reads it: all senses on one line, each in a
<div class="ds-list"> with a "n." label when there are several, or one <div class="ds-single">.
Senses come from data/define.txt: one word a line, "word<TAB>sense<TAB>sense...". An unknown
word gets the page with "Word not found in the Dictionary".
"""
import os
from urllib.parse import unquote

DATA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "data", "define.txt")


def escape(text):
    return text.replace("&", "&amp;").replace("<", "&lt;").replace(">", "&gt;").replace('"', "&quot;")


def handle(url, body):
    word = unquote(url.path.lstrip("/")).strip()
    senses = []
    with open(DATA, encoding="utf-8") as f:
        for line in f:
            fields = line.rstrip("\n").split("\t")
            if fields[0].lower() == word.lower():
                senses = [s for s in fields[1:] if s]
                break
    title = "<html><head><title>" + escape(word) + "</title></head><body>\n"
    if not senses:
        page = title + "<p>Word not found in the Dictionary and Encyclopedia.</p>\n"
    elif len(senses) == 1:
        page = title + '<h1>' + escape(word) + '</h1><div class="ds-single">' + escape(senses[0]) + "</div>\n"
    else:
        page = title + '<h1>' + escape(word) + '</h1>' + "".join(
            '<div class="ds-list"><b>' + str(i) + '.</b> ' + escape(s) + "</div>"
            for i, s in enumerate(senses, 1)) + "\n"
    return 200, "text/html; charset=utf-8", (page + "</body></html>\n").encode("utf-8")
