#!/usr/bin/env python3
"""Stand-in for the public EPID group certificate service, on 127.0.0.1.

Usage: serve.py <folder> [port]   (port 8765 by default)
GET /epid11/<GroupID>/pubkey.crt answers with <folder>/<GroupID>.crt, or 404 when that file is absent.
"""
import os
import re
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

folder = sys.argv[1]
port = int(sys.argv[2]) if len(sys.argv) > 2 else 8765


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        match = re.fullmatch(r"/epid11/([0-9A-Fa-f]{8})/pubkey\.crt", self.path)
        path = match and os.path.join(folder, match.group(1).upper() + ".crt")
        if not path or not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as f:
            body = f.read()
        self.send_response(200)
        self.send_header("Content-Type", "application/pkix-cert")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(("127.0.0.1", port), Handler).serve_forever()
