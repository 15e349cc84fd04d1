# Stand-in for the game's update server (the CDN that CDebugInv, UIGameStarter and CUIResWWW download
# from). At start it builds a static folder in a temp dir - channel list (plus an empty and a broken
# one), proxy files (one whose resource address is missing), version file, UI resource zips made from
# stubs/cdn/res/<version>/, and the hot-update code module when --code is given - and serves it on
# 127.0.0.1 with http.server until stopped (Ctrl+C or SIGTERM). Files go out in 8 KB pieces 20 ms
# apart, so a download lasts some frames, as over a real network.
# Usage: python3 stubs/cdn/server.py [--port 8765] [--code FILE]   (--port 0 picks a free port)
import argparse
import functools
import http.server
import os
import shutil
import signal
import struct
import sys
import tempfile
import time
import zipfile
import zlib

HERE = os.path.dirname(os.path.abspath(__file__))
CODE_VERSION = "1001"


def blank_png(size=4):
    # A white size x size RGB image: the placeholder picture of the UI package.
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    rows = b"".join(b"\x00" + b"\xff" * 3 * size for _ in range(size))
    header = struct.pack(">IIBBBBB", size, size, 8, 2, 0, 0, 0)
    return b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", header) + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b"")


def version_files(version):
    # Name in the zip -> bytes: the files of stubs/cdn/res/<version>/ plus the placeholder picture.
    src = os.path.join(HERE, "res", str(version))
    files = {}
    for folder, _, names in os.walk(src):
        for name in names:
            path = os.path.join(folder, name)
            with open(path, "rb") as f:
                files[os.path.relpath(path, src).replace(os.sep, "/")] = f.read()
    files["blank_v%d.png" % version] = blank_png()
    return files


def write_zip(path, files):
    with zipfile.ZipFile(path, "w", zipfile.ZIP_DEFLATED) as z:
        for name in sorted(files):
            z.writestr(name, files[name])


def write_text(path, text):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "w", encoding="utf-8", newline="") as f:
        f.write(text)


class Handler(http.server.SimpleHTTPRequestHandler):
    def copyfile(self, source, outputfile):
        for piece in iter(lambda: source.read(8192), b""):
            outputfile.write(piece)
            time.sleep(0.02)


def build(www, port, code):
    base = "http://127.0.0.1:%d/" % port
    versions = sorted(int(n) for n in os.listdir(os.path.join(HERE, "res")) if n.isdigit())
    channel = '  <channel id="%s" name="%s" hot_version="%s" hot_res="%s" hot_code="%s" resServer="%s" resServerVersionCfg="%s"/>\n'
    write_text(os.path.join(www, "VERSION_CN", "android", "cfg_channel.html"), "<channels>\n"
               + channel % ("1", "Local", base + "ver.txt", base + "res/", base + "code/", base + "res/", base + "ver.txt")
               + channel % ("2", "Local (fallback)", base + "missing/ver.txt;" + base + "ver.txt",
                            base + "missing/;" + base + "res/", base + "missing/;" + base + "code/", base + "res/", base + "ver.txt")
               + "</channels>\n")
    write_text(os.path.join(www, "VERSION_CN", "android", "cfg_empty.html"), "")
    write_text(os.path.join(www, "VERSION_CN", "android", "cfg_broken.html"), "<channels><channel id=")
    write_text(os.path.join(www, "proxy.txt"), "%sver.txt,%sres/,%scode/" % (base, base, base))
    write_text(os.path.join(www, "proxy_nores.txt"), "%sver.txt,%smissing/,%smissing/" % (base, base, base))
    write_text(os.path.join(www, "ver.txt"), "%s,%d\n" % (CODE_VERSION, versions[-1]))
    os.makedirs(os.path.join(www, "res", "full"))
    full = {}
    for v in versions:
        files = version_files(v)
        write_zip(os.path.join(www, "res", "%d.zip" % v), files)
        full.update(files)
    write_zip(os.path.join(www, "res", "full", "%d_full.zip" % versions[-1]), full)
    if code:
        os.makedirs(os.path.join(www, "code", CODE_VERSION))
        shutil.copyfile(code, os.path.join(www, "code", CODE_VERSION, "belterio_dyn.bytes"))


def main():
    parser = argparse.ArgumentParser(description="Update-server stand-in.")
    parser.add_argument("--port", type=int, default=8765)
    parser.add_argument("--code", help="hot-update code module (.NET assembly) served as belterio_dyn.bytes")
    args = parser.parse_args()
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    with tempfile.TemporaryDirectory(prefix="cdn-") as www:
        handler = functools.partial(Handler, directory=www)
        with http.server.ThreadingHTTPServer(("127.0.0.1", args.port), handler) as server:
            port = server.server_address[1]
            build(www, port, args.code)
            print("serving on http://127.0.0.1:%d" % port, flush=True)
            try:
                server.serve_forever()
            except KeyboardInterrupt:
                pass


if __name__ == "__main__":
    main()
