#!/usr/bin/env python3
"""Stand-in for Mu's update server, on this machine only: serves the manifest /mu.xml (a Mu
element with version and url) and the installer stand-in /MuSetup.exe (stubs/installer).

  update_server.py [--port 8765] [--version 1.0.0.0]
The version on offer is Mu's own by default; a greater one makes Check For Update offer it."""
import argparse, http.server, os

HERE = os.path.dirname(os.path.abspath(__file__))
INSTALLER = os.path.join(HERE, "installer", "bin", "Debug", "net48", "MuSetup.exe")


def main():
    p = argparse.ArgumentParser()
    p.add_argument("--port", type=int, default=8765)
    p.add_argument("--version", default="1.0.0.0")
    args = p.parse_args()
    manifest = "<updates><Mu><version>%s</version><url>http://localhost:%d/MuSetup.exe</url></Mu></updates>" % (args.version, args.port)

    class Handler(http.server.BaseHTTPRequestHandler):
        def do_GET(self):
            if self.path == "/mu.xml":
                body, kind = manifest.encode(), "text/xml"
            elif self.path == "/MuSetup.exe":
                body, kind = open(INSTALLER, "rb").read(), "application/octet-stream"
            else:
                return self.send_error(404)
            self.send_response(200)
            self.send_header("Content-Type", kind)
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)

    http.server.ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()


if __name__ == "__main__":
    main()
