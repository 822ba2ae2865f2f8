#!/usr/bin/env python3
"""Stand-in for WallDesigner's version server.

Answers GET .../walldesignerversion with {"version": VERSION, "urlpath": URLPATH}.
Usage: version_server.py PORT VERSION URLPATH   (PORT 0 takes a free port; the port is printed)
The program reaches it as its proxy: http_proxy=http://127.0.0.1:PORT
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        if not self.path.split('?')[0].endswith('/walldesignerversion'):
            self.send_error(404)
            return
        body = json.dumps({'version': sys.argv[2], 'urlpath': sys.argv[3]}).encode()
        self.send_response(200)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


server = HTTPServer(('127.0.0.1', int(sys.argv[1])), Handler)
print(server.server_port, flush=True)
server.serve_forever()
