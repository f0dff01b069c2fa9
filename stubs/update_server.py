#!/usr/bin/env python3
"""Stand-in for the game's update server, which is outside this project.

Answers the launcher's version query (GET PATH?game=&protection=&version=&master=[&comments=]) with
<autopatch><download mandatory="0|1" file="URL"/></autopatch> when the query's version is older than
LATEST, and <autopatch/> when not. Serves the PATCH file over HTTP at /<its name>, with its
Content-Length. --download gives another download URL, such as ftp:// served by python3 -m pyftpdlib.
"""
import argparse
import os
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
parser.add_argument("--port", type=int, default=8765)
parser.add_argument("--path", default="/autopatch", help="the path of Autopatch/@URL")
parser.add_argument("--latest", default="1.0.1.0", help="the latest game version")
parser.add_argument("--patch", required=True, help="the file served as the patch")
parser.add_argument("--mandatory", action="store_true")
parser.add_argument("--download", help="download URL (default: the patch served here)")
args = parser.parse_args()
patch_name = os.path.basename(args.patch)
download = args.download or "http://localhost:%d/%s" % (args.port, patch_name)


def version(text):
    return [int(part) for part in text.split(".")]


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if url.path == args.path:
            query = parse_qs(url.query)
            if version(query["version"][0]) < version(args.latest):
                body = '<autopatch><download mandatory="%d" file="%s"/></autopatch>' % (args.mandatory, download)
            else:
                body = "<autopatch/>"
            self.reply(body.encode(), "text/xml")
        elif url.path == "/" + patch_name:
            with open(args.patch, "rb") as f:
                self.reply(f.read(), "application/octet-stream")
        else:
            self.send_error(404)

    def reply(self, body, content_type):
        self.send_response(200)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


ThreadingHTTPServer(("localhost", args.port), Handler).serve_forever()
