#!/usr/bin/env python3
"""Stand-in for SQL Server, for running and testing the programs on this machine.

Speaks enough TDS 7.4 on 127.0.0.1 for Mono's SqlClient (PRELOGIN without encryption, LOGIN7,
SQL batches) and runs each statement on one in-memory SQLite database shared by all connections.
The T-SQL the programs send is mapped onto SQLite: GetDate(), isnull(), datediff(ss, a, b), and a
leading WAITFOR DELAY.

Use: sqlserver_tds.py PORT USER PASSWORD [SCRIPT.sql ...]   (the scripts run once, at start)
"""
import datetime
import re
import socketserver
import sqlite3
import struct
import sys
import threading
import time

PORT, USER, PASSWORD, SCRIPTS = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4:]
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # Latin1_General_CI_AS

db = sqlite3.connect(":memory:", check_same_thread=False, isolation_level=None)
db_lock = threading.Lock()


def getdate():
    return datetime.datetime.now().isoformat(" ", "milliseconds")


def datediff(unit, start, end):
    if unit.lower() != "ss":
        raise ValueError("datediff: only ss is mapped")
    if start is None or end is None:
        return None
    seconds = lambda text: datetime.datetime.fromisoformat(text).replace(microsecond=0)
    return int((seconds(end) - seconds(start)).total_seconds())


db.create_function("getdate", 0, getdate)
db.create_function("datediff", 3, datediff)


def to_sqlite(sql):
    sql = re.sub(r"\bisnull\s*\(", "ifnull(", sql, flags=re.I)
    return re.sub(r"\bdatediff\s*\(\s*(\w+)\s*,", r"datediff('\1',", sql, flags=re.I)


def b_varchar(text):
    data = text.encode("utf-16-le")
    return bytes([len(data) // 2]) + data


def us_varchar(text):
    data = text.encode("utf-16-le")
    return struct.pack("<H", len(data) // 2) + data


def nvarchar_value(value):
    if value is None:
        return b"\xff\xff"
    data = str(value)[:4000].encode("utf-16-le")
    return struct.pack("<H", len(data)) + data


def done(status, count=0):
    return struct.pack("<BHHQ", 0xFD, status, 0, count)


def error(number, severity, message):
    body = struct.pack("<iBB", number, 1, severity) + us_varchar(message) + b_varchar("sqlserver_tds") + b_varchar("") + struct.pack("<i", 1)
    return struct.pack("<BH", 0xAA, len(body)) + body


def run_batch(sql):
    """Answer to one SQL batch: the rows of a query, or the count of rows changed."""
    wait = re.match(r"\s*waitfor\s+delay\s+'(\d+):(\d+):(\d+)'", sql, re.I)
    if wait:  # a leading WAITFOR DELAY 'hh:mm:ss' pauses before the rest of the batch runs
        hours, minutes, seconds = map(int, wait.groups())
        time.sleep(hours * 3600 + minutes * 60 + seconds)
        sql = sql[wait.end():]
    try:
        with db_lock:
            cursor = db.execute(to_sqlite(sql))
            rows = cursor.fetchall()
    except sqlite3.Error as exc:
        return error(50000, 16, str(exc)) + done(0x02)
    if cursor.description is None:
        return done(0x10, cursor.rowcount) if cursor.rowcount >= 0 else done(0)
    answer = struct.pack("<BH", 0x81, len(cursor.description))
    for column in cursor.description:
        answer += struct.pack("<IHBH", 0, 0x01, 0xE7, 8000) + COLLATION + b_varchar(column[0])
    for row in rows:
        answer += b"\xd1" + b"".join(nvarchar_value(value) for value in row)
    return answer + done(0x10, len(rows))


class Connection(socketserver.BaseRequestHandler):
    packet_size = 4096

    def receive(self, size):
        data = b""
        while len(data) < size:
            part = self.request.recv(size - len(data))
            if not part:
                raise ConnectionResetError
            data += part
        return data

    def receive_message(self):
        """Joins the packets of one message up to the one with the EOM status bit."""
        data = b""
        while True:
            kind, status, length = struct.unpack(">BBH", self.receive(8)[:4])
            data += self.receive(length - 8)
            if status & 0x01:
                return kind, data

    def send(self, data):
        room = self.packet_size - 8
        parts = [data[i:i + room] for i in range(0, len(data), room)]
        for number, part in enumerate(parts, 1):
            status = 0x01 if number == len(parts) else 0x00
            self.request.sendall(struct.pack(">BBHHBB", 0x04, status, len(part) + 8, 0, number % 256, 0) + part)

    def login(self, data):
        self.packet_size = struct.unpack_from("<I", data, 8)[0] or 4096

        def field(position):
            offset, chars = struct.unpack_from("<HH", data, position)
            return data[offset:offset + 2 * chars]

        user = field(40).decode("utf-16-le")
        password = bytes((((b ^ 0xA5) & 0x0F) << 4) | ((b ^ 0xA5) >> 4) for b in field(44)).decode("utf-16-le")
        if (user, password) != (USER, PASSWORD):
            self.send(error(18456, 14, "Login failed for user '%s'." % user) + done(0x02))
            return False
        ack = b"\x01" + bytes([0x74, 0x00, 0x00, 0x04]) + b_varchar("sqlserver_tds") + bytes([16, 0, 0, 0])
        self.send(struct.pack("<BH", 0xAD, len(ack)) + ack + done(0))
        return True

    def handle(self):
        try:
            while True:
                kind, data = self.receive_message()
                if kind == 0x12:  # PRELOGIN: VERSION, then ENCRYPTION = 2 (not supported)
                    self.send(bytes([0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF]) + bytes([16, 0, 0, 0, 0, 0]) + b"\x02")
                elif kind == 0x10 and not self.login(data):
                    return
                elif kind == 0x01:  # SQL batch: ALL_HEADERS (its length first), then UTF-16LE text
                    headers = struct.unpack_from("<I", data)[0]
                    self.send(run_batch(data[headers:].decode("utf-16-le")))
        except (ConnectionResetError, BrokenPipeError):
            return  # the client closed the socket


for script in SCRIPTS:
    with open(script, encoding="utf-8") as file:
        db.executescript(to_sqlite(file.read()))

socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer.daemon_threads = True
with socketserver.ThreadingTCPServer(("127.0.0.1", PORT), Connection) as server:
    server.serve_forever()
