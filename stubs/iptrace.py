"""Stands in for the IP trace service (trace.example/trace/q1.php?q=<ip>).

Answers plain text, one field a line: country, region, city, latitude, longitude, for the
first address range in data/trace.txt ("range<TAB>country<TAB>region<TAB>city<TAB>lat<TAB>lon",
the range in CIDR form) that holds the address. An address in no range gets an empty reply,
which the caller prints as unable to trace.
"""
import ipaddress
import os
from urllib.parse import parse_qs

DATA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "data", "trace.txt")


def handle(url, body):
    try:
        address = ipaddress.ip_address(parse_qs(url.query).get("q", [""])[0].strip())
    except ValueError:
        address = None
    text = ""
    with open(DATA, encoding="utf-8") as f:
        for line in f:
            fields = line.rstrip("\n").split("\t")
            if address is not None and len(fields) == 6 and address in ipaddress.ip_network(fields[0], strict=False):
                text = "\n".join(fields[1:]) + "\n"
                break
    return 200, "text/plain; charset=utf-8", text.encode("utf-8")
