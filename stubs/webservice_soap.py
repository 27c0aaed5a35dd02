#!/usr/bin/env python3
"""Stand-in for the web service that receives RepliCliWS's commands (SOAP 1.1, operation
EnviaComandos), for running and testing the program on this machine.

With the right Usuario and Senha it keeps each Dados it receives, in arrival order, as a file of
its own (000001.txt, 000002.txt, ...) in the output folder and answers an empty result; with a
wrong one it keeps nothing and answers an error text.

Use: webservice_soap.py PORT USER PASSWORD OUTPUT_FOLDER
"""
import http.server
import os
import sys
import threading
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape

PORT, USER, PASSWORD, OUTPUT = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
NAMESPACE = "{http://tempuri.org/}"
ANSWER = ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/">'
          '<soap:Body><EnviaComandosResponse xmlns="http://tempuri.org/"><EnviaComandosResult>%s</EnviaComandosResult>'
          '</EnviaComandosResponse></soap:Body></soap:Envelope>')
keep_lock = threading.Lock()


class Service(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        call = ET.fromstring(self.rfile.read(int(self.headers["Content-Length"]))).find(".//" + NAMESPACE + "EnviaComandos")
        text = lambda name: call.findtext(NAMESPACE + name, "")
        if (text("Usuario"), text("Senha")) != (USER, PASSWORD):
            result = "Erro: usuario ou senha invalidos"
        else:
            result = ""
            with keep_lock:
                name = os.path.join(OUTPUT, "%06d.txt" % (len(os.listdir(OUTPUT)) + 1))
                with open(name, "w", encoding="utf-8", newline="") as file:
                    file.write(text("Dados"))
        body = (ANSWER % escape(result)).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


os.makedirs(OUTPUT, exist_ok=True)
http.server.ThreadingHTTPServer(("127.0.0.1", PORT), Service).serve_forever()
