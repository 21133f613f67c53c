#!/usr/bin/env python3
# Camera stand-in: a plain HTTP stand-in for the camera's CGI, bound to 127.0.0.1; not the device.
#
# Usage: python3 stubs/camera.py --port PORT --params FILE [--user USER --password PASSWORD] [--log FILE]
# Serves GET /cgi-bin/admin/getparam.cgi?PREFIX (lines of FILE whose name starts with PREFIX)
# and GET /cgi-bin/viewer/camctrl.cgi?QUERY (recorded to stdout and the log, answers "OK").
# Prints "listening PORT" once ready. Python 3.11 standard library only.
import argparse
import base64
import hmac
import signal
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote

args = None
log_file = None
log_lock = threading.Lock()


def read_params(path):
    """Return the name='value' lines of the parameter file, in file order."""
    with open(path, encoding="utf-8") as f:
        lines = [line.strip() for line in f]
    return [line for line in lines if line and not line.startswith("#")]


def record(query):
    """Print a camctrl request to stdout and append it to the log file, if any."""
    with log_lock:
        print(f"camctrl {query}", flush=True)
        if log_file:
            log_file.write(query + "\n")
            log_file.flush()


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"  # keep-alive; every response carries Content-Length

    def log_message(self, format, *args):
        pass  # no per-request stderr noise

    def reply(self, status, body=b"", headers=()):
        self.send_response(status)
        for name, value in headers:
            self.send_header(name, value)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def authorized(self):
        if not (args.user and args.password):
            return True
        token = base64.b64encode(f"{args.user}:{args.password}".encode()).decode()
        given = self.headers.get("Authorization", "")
        return hmac.compare_digest(given.encode(), f"Basic {token}".encode())

    def do_GET(self):
        if not self.authorized():
            return self.reply(401, headers=[("WWW-Authenticate", 'Basic realm="camera"')])
        path, _, query = self.path.partition("?")
        if path == "/cgi-bin/admin/getparam.cgi":
            prefix = unquote(query)
            lines = [line for line in read_params(args.params) if line.split("=", 1)[0].startswith(prefix)]
            return self.reply(200, "".join(line + "\r\n" for line in lines).encode())
        if path == "/cgi-bin/viewer/camctrl.cgi":
            record(query)
            return self.reply(200, b"OK\r\n")
        self.reply(404)


def main():
    global args, log_file
    parser = argparse.ArgumentParser(description="Camera stand-in (not the device).")
    parser.add_argument("--port", type=int, required=True, help="TCP port on 127.0.0.1; 0 picks a free one")
    parser.add_argument("--params", required=True, help="file of name='value' lines, re-read per request")
    parser.add_argument("--user")
    parser.add_argument("--password")
    parser.add_argument("--log", help="file that receives one line per camctrl request")
    args = parser.parse_args()
    if args.log:
        log_file = open(args.log, "w", encoding="utf-8")  # created empty at start
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.daemon_threads = True
    print(f"listening {server.server_address[1]}", flush=True)
    try:
        server.serve_forever()
    except (KeyboardInterrupt, SystemExit):
        pass
    finally:
        server.server_close()
        if log_file:
            log_file.close()


if __name__ == "__main__":
    main()
