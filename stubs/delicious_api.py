#!/usr/bin/env python3
"""Stand-in for the del.icio.us API and the program's update URL, which can't be had here.
Run it as the program's HTTP proxy (http_proxy=http://127.0.0.1:PORT); it answers by path:
/api/posts/all and /api/posts/add (HTTP Basic authentication), and any path ending in /version.
Usage: delicious_api.py PORT USER PASSWORD "MAJOR.MINOR DOWNLOAD-URL" [POSTS.xml]"""
import base64, sys
import xml.etree.ElementTree as ET
from http.server import HTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qs

port, user, password, version = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
posts_file = sys.argv[5] if len(sys.argv) > 5 else None
posts = ET.parse(posts_file).getroot() if posts_file else ET.Element("posts")
posts.set("user", user)
credentials = "Basic " + base64.b64encode(f"{user}:{password}".encode()).decode()


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if url.path.endswith("/version"):
            return self.answer(200, version)
        if self.headers.get("Authorization") != credentials:
            return self.answer(401, "Unauthorized", ("WWW-Authenticate", 'Basic realm="del.icio.us API"'))
        if url.path == "/api/posts/all":
            return self.answer(200, ET.tostring(posts, encoding="unicode"))
        if url.path == "/api/posts/add":
            query = {name: values[0] for name, values in parse_qs(url.query).items()}
            if "url" not in query:
                return self.answer(200, '<result code="something went wrong" />')
            for old in posts.findall("post"):
                if old.get("href") == query["url"]:
                    posts.remove(old)
            ET.SubElement(posts, "post", href=query["url"], description=query.get("description", ""),
                          extended=query.get("extended", ""), tag=query.get("tags", ""), time=query.get("dt", ""))
            if posts_file:
                ET.ElementTree(posts).write(posts_file, encoding="unicode")
            return self.answer(200, '<result code="done" />')
        self.answer(404, "Not found")

    def answer(self, code, body, *headers):
        data = body.encode()
        self.send_response(code)
        for name, value in headers:
            self.send_header(name, value)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


HTTPServer(("127.0.0.1", port), Handler).serve_forever()
