#!/usr/bin/env python3
"""Stand-in for the launcher's update server, listening on 127.0.0.1 only.

Each folder in stubs/mods is a sample mod whose manifest.json carries "Name" and "Version". Every
request for latest.json zips each of them anew (the mod's folder at the zip's root), hashes the zips
and answers the index that the launcher reads; the zips are then served from /mods/<folder>.zip.
Given a launcher exe and its version, the index lists and serves it as the launcher too.

    python3 stubs/update_server.py [--port 8765] [--launcher EXE VERSION]
"""
import argparse
import datetime
import hashlib
import http.server
import io
import json
import os
import zipfile

MODS = os.path.join(os.path.dirname(os.path.abspath(__file__)), "mods")


def zip_folder(folder):
    data = io.BytesIO()
    with zipfile.ZipFile(data, "w", zipfile.ZIP_DEFLATED) as archive:
        for root, _, names in os.walk(os.path.join(MODS, folder)):
            for name in sorted(names):
                path = os.path.join(root, name)
                archive.write(path, os.path.relpath(path, MODS))
    return data.getvalue()


def entry(files, base, path, data):
    files[path] = data
    return {"url": base + path, "sha256": hashlib.sha256(data).hexdigest()}


class Handler(http.server.BaseHTTPRequestHandler):
    launcher = None
    files = {}

    def build_index(self):
        base, files, mods = "http://" + self.headers["Host"], {}, []
        for folder in sorted(os.listdir(MODS)):
            with open(os.path.join(MODS, folder, "manifest.json"), encoding="utf-8-sig") as f:
                manifest = json.load(f)
            mods.append(dict(id=folder, name=manifest["Name"], version=manifest["Version"], folder=folder,
                             **entry(files, base, "/mods/" + folder + ".zip", zip_folder(folder))))
        index = {"updated": datetime.datetime.now(datetime.timezone.utc).isoformat(), "mods": mods}
        if self.launcher:
            exe, version = self.launcher
            with open(exe, "rb") as f:
                index["launcher"] = dict(version=version, **entry(files, base, "/launcher/" + os.path.basename(exe), f.read()))
        Handler.files = files
        return json.dumps(index, ensure_ascii=False).encode("utf-8")

    def do_GET(self):
        path = self.path.split("?")[0]
        body = self.build_index() if path == "/latest.json" else Handler.files.get(path)
        if body is None:
            return self.send_error(404)
        self.send_response(200)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8765)
    parser.add_argument("--launcher", nargs=2, metavar=("EXE", "VERSION"))
    args = parser.parse_args()
    Handler.launcher = args.launcher
    http.server.ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()
