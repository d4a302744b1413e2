#!/usr/bin/env python3
"""Stand-in for the vendor support site (www.vendor-support.example and
www.vendor-support-cn.example). It answers the catalogue calls that SolveZa and the system
control service make -- GetPDCPUName, GetPDOS, GetPDDrivers, GetPDBIOS and CheckModelExists --
from data files kept by model: DATA/<model>/<call>.json. A model or call with no file gets
{"Status": "FAIL"}. It listens on 127.0.0.1 only and prints its address on the first line.

    python3 server.py [--port 8090] [--data DIR]
"""
import argparse
import json
import os
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

CALLS = {"GetPDCPUName", "GetPDOS", "GetPDDrivers", "GetPDBIOS", "CheckModelExists"}


class Handler(BaseHTTPRequestHandler):
    data_dir = None

    def do_GET(self):
        url = urlparse(self.path)
        call = url.path.rsplit("/", 1)[-1]
        model = parse_qs(url.query).get("model", [""])[0]
        path = os.path.join(self.data_dir, model, call + ".json")
        answer = {"Status": "FAIL", "Message": "no data for %s %s" % (call, model)}
        if call in CALLS and model and os.path.dirname(os.path.abspath(path)) == os.path.abspath(os.path.join(self.data_dir, model)) and os.path.isfile(path):
            with open(path, encoding="utf-8") as f:
                answer = json.load(f)
        body = json.dumps(answer).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, format, *args):
        pass


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8090)
    parser.add_argument("--data", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "data"))
    args = parser.parse_args()
    Handler.data_dir = args.data
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print("http://127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
