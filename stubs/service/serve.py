#!/usr/bin/env python3
"""Stand-in for the maker's driver download service (downloadcenter.intel.com and
downloadmirror.intel.com), which these machines cannot reach. Serves HTTPS on 127.0.0.1:443 with
the certificate that setup.sh makes; /etc/hosts points both names here.

    serve.py CATALOGUE [RECEIVED]

Every answer is computed from CATALOGUE/catalogue.xml, read anew on each request, and driver
files are CATALOGUE/files/<URL path>. RECEIVED (default $TMPDIR/driver-service-received) gets
requests.log (one line a request: method, path, Range header) and each POSTed error report as
report-N.json. Prints "listening" once the port is bound.

catalogue.xml:
    <Catalogue FileRate="bytes a second, 0 = unlimited">
      <ProductLine Id="" Name=""><Board Id="" Name="" Aliases="model model2"/></ProductLine>
      <OperatingSystem Name="" EPMID="" Is64="1" IsServer="0" Version="10.0"/>
      <IduuVersion Version="" IsCriticalUpdate="false" DownloadUrl="" LaunchFilePath="" Is32BitApp="false"/>
      <Drivers><Driver Boards="board ids">(the node that DriverManager's Driver reads)</Driver></Drivers>
    </Catalogue>
"""
import copy
import os
import ssl
import sys
import tempfile
import threading
import time
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlsplit

CERT_DIR = "/etc/driverupdate-service"
CATALOGUE = os.path.abspath(sys.argv[1])
RECEIVED = os.path.abspath(sys.argv[2] if len(sys.argv) > 2 else
                           os.path.join(tempfile.gettempdir(), "driver-service-received"))
FILES = os.path.join(CATALOGUE, "files")
lock = threading.Lock()


def table(root_name, row_name, rows):
    """A DataSet-shaped document: one element a row, one child element a column."""
    root = ET.Element(root_name)
    for row in rows:
        el = ET.SubElement(root, row_name)
        for column, value in row:
            ET.SubElement(el, column).text = value
    return root


def boards(cat):
    for line in cat.iter("ProductLine"):
        for board in line.iter("Board"):
            yield line, board


def drivers(cat, board_id=None):
    root = ET.Element("Drivers")
    for node in cat.iterfind("Drivers/*"):
        if board_id is None or board_id in node.get("Boards", "").split():
            node = copy.deepcopy(node)
            node.attrib.pop("Boards", None)
            root.append(node)
    return root


def answer(name, query, cat):
    """The XML element for API call `name`, or None when it names nothing."""
    arg = query.get("id", query.get("alias", [""]))[0]
    if name == "GetProductGroups":
        return table("ProductGroups", "Chipset",
                     [[("Chipset_ID", l.get("Id")), ("Chipset_Name", l.get("Name"))] for l in cat.iter("ProductLine")])
    if name == "GetProductsByGroup":
        return table("Products", "DesktopBoard",
                     [[("Motherboard_ID", b.get("Id")), ("Motherboard_Name", b.get("Name"))]
                      for l, b in boards(cat) if l.get("Id") == arg])
    if name == "GetProductsByAlias":
        for _, b in boards(cat):
            if arg.lower() in b.get("Aliases", "").lower().split():
                root = ET.Element("Product")
                ET.SubElement(root, "Motherboard_ID").text = b.get("Id")
                ET.SubElement(root, "Motherboard_Name").text = b.get("Name")
                return root
        return None
    if name == "GetByProductId":
        return drivers(cat, arg)
    if name == "GetAllDownloads":
        return drivers(cat)
    if name == "OSList.xml":
        return table("OSList", "OperatingSystem", [list(o.attrib.items()) for o in cat.iter("OperatingSystem")])
    if name == "IDUU_Version.xml":
        return table("IDUU_Versions", "IDUU_Version_Detail", [list(v.attrib.items()) for v in cat.iter("IduuVersion")])
    return None


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def parse_request(self):
        # TestApiPath sends "Head": methods are taken in any letter case.
        ok = super().parse_request()
        self.command = self.command.upper()
        return ok

    def log_message(self, fmt, *args):
        pass

    def record(self):
        with lock, open(os.path.join(RECEIVED, "requests.log"), "a") as log:
            log.write(f"{self.command} {self.headers.get('Host', '')}{self.path} {self.headers.get('Range', '')}\n")

    def send(self, status, body, ctype="application/xml", extra=()):
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        for header in extra:
            self.send_header(*header)
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)

    def do_GET(self):
        self.record()
        url = urlsplit(self.path)
        cat = ET.parse(os.path.join(CATALOGUE, "catalogue.xml")).getroot()
        name = [p for p in url.path.split("/") if p][-1:] or [""]
        el = answer(name[0], parse_qs(url.query), cat)
        if el is not None:
            return self.send(200, ET.tostring(el, encoding="utf-8", xml_declaration=True))
        path = os.path.normpath(os.path.join(FILES, unquote(url.path).lstrip("/")))
        if not path.startswith(FILES + os.sep) or not os.path.isfile(path):
            return self.send(404, b"not found", "text/plain")
        self.send_file(path, int(cat.get("FileRate", "0")))

    do_HEAD = do_GET

    def send_file(self, path, rate):
        size = os.path.getsize(path)
        start, status, extra = 0, 200, [("Accept-Ranges", "bytes")]
        rng = self.headers.get("Range", "")
        if rng.startswith("bytes=") and rng[6:].split("-")[0].isdigit():
            start = int(rng[6:].split("-")[0])
            if start >= size:
                return self.send(416, b"", "text/plain", [("Content-Range", f"bytes */{size}")])
            status = 206
            extra.append(("Content-Range", f"bytes {start}-{size - 1}/{size}"))
        self.send_response(status)
        self.send_header("Content-Type", "application/octet-stream")
        self.send_header("Content-Length", str(size - start))
        for header in extra:
            self.send_header(*header)
        self.end_headers()
        if self.command == "HEAD":
            return
        chunk = 8192 if rate <= 0 else max(1, min(8192, rate // 10))
        try:
            with open(path, "rb") as f:
                f.seek(start)
                while data := f.read(chunk):
                    self.wfile.write(data)
                    if rate > 0:
                        time.sleep(len(data) / rate)
        except (BrokenPipeError, ConnectionResetError, ssl.SSLError):
            self.close_connection = True

    def do_POST(self):
        self.record()
        body = self.rfile.read(int(self.headers.get("Content-Length", "0")))
        with lock:
            n = len([f for f in os.listdir(RECEIVED) if f.startswith("report-")]) + 1
            with open(os.path.join(RECEIVED, f"report-{n}.json"), "wb") as f:
                f.write(body)
        self.send(200, b"", "text/plain")


def main():
    os.makedirs(RECEIVED, exist_ok=True)
    server = ThreadingHTTPServer(("127.0.0.1", 443), Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(os.path.join(CERT_DIR, "server.crt"), os.path.join(CERT_DIR, "server.key"))
    server.socket = context.wrap_socket(server.socket, server_side=True)
    server.daemon_threads = True
    print("listening", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
