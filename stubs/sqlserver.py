# Stand-in for SQL Server: speaks the part of TDS that the program's SqlClient uses and
# hands each statement on to SQLite. Usage: python3 stubs/sqlserver.py PORT DBFILE
import socketserver, sqlite3, struct, sys


def packet(kind, data):
    return struct.pack('>BBHHBB', kind, 1, len(data) + 8, 0, 1, 0) + data


def done(count):
    return struct.pack('<BHHQ', 0xFD, 0x10, 0, count)


def execute(data):
    pos = struct.unpack_from('<I', data)[0] + 6
    values = []
    while pos < len(data):
        size = data[pos] * 2
        name = data[pos + 1:pos + 1 + size].decode('utf-16-le')
        length, = struct.unpack_from('<H', data, pos + size + 3)
        pos += size + 10
        if length == 0xFFFF:
            value = b''
            pos += 8
            size, = struct.unpack_from('<I', data, pos)
            while size:
                value += data[pos + 4:pos + 4 + size]
                pos += 4 + size
                size, = struct.unpack_from('<I', data, pos)
            pos += 4
        else:
            size, = struct.unpack_from('<H', data, pos)
            value = data[pos + 2:pos + 2 + size]
            pos += 2 + size
        values.append((name[1:], value.decode('utf-16-le')))
    with sqlite3.connect(sys.argv[2]) as db:
        return done(db.execute(values[0][1], dict(values[2:])).rowcount)


class Handler(socketserver.StreamRequestHandler):
    def handle(self):
        while True:
            data, status = b'', 0
            while not status & 1:
                head = self.rfile.read(8)
                if len(head) < 8:
                    return
                kind, status, size = struct.unpack('>BBH', head[:4])
                data += self.rfile.read(size - 8)
            if kind == 0x12:
                reply = b'\0\0\x0b\0\x06\x01\0\x11\0\x01\xff\x0f\0\x07\xd0\0\0\x02'
            elif kind == 0x10:
                name = 'sqlite3'.encode('utf-16-le')
                ack = b'\x01\x74\0\0\x04' + bytes([len(name) // 2]) + name + b'\x0f\0\x07\xd0'
                reply = (b'\xe3\x08\0\x07\x05\x09\x04\xd0\0\x34\0' + b'\xad' +
                         struct.pack('<H', len(ack)) + ack + done(0))
            else:
                reply = execute(data)
            self.wfile.write(packet(4, reply))


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
