#!/usr/bin/env python3
"""Stand-in for a 13.56 MHz RFID reader module on a serial port.

No reader hardware exists here, so this program plays the device: it opens a
pseudo-terminal, links its slave to the path given on the command line and
answers the ASCII command set that MultiISO's CommandSet sends, one reply line
ending in CR LF per command, from the state it keeps (EEPROM, flags, key store,
GPIO levels and the cards in its field).  It is not a rebuilt firmware.

    python3 stubs/reader.py /tmp/ttyRFID0 --module Smart13.56 --card mifare1k

Cards (--card KIND[:UID], repeatable, first admitted card is selected):
mifare1k, ultralight, iso15693, srx, desfire.  For iso15693 and srx the UID
bytes carry the tag's type (E0 04 01.. is an ICode SL2, D0 02 18.. an SRI512).
--register enters the port in Mono's registry files the way Windows does for a
serial device, and removes it again on exit.
"""
import argparse
import os
import select
import shutil
import signal
import sys
import tty

HEX = set("0123456789ABCDEFabcdef")
TRANSPORT = {"AA": ("A", bytes.fromhex("A0A1A2A3A4A5")),
             "BB": ("B", bytes.fromhex("B0B1B2B3B4B5")),
             "FF": ("AB", bytes(6 * [0xFF]))}
# Block counts by the type bytes of the UID, as the tags' data sheets give them.
ISO15693_BLOCKS = {(0x04, 0x01): 28, (0x04, 0x02): 40, (0x07, 0x00): 64,
                   (0x07, 0x80): 64, (0x07, 0xC0): 8, (0x07, 0xC2): 8}
SRX_BLOCKS = {0x0C: 16, 0x06: 16, 0x0F: 64, 0x07: 128, 0x03: 128}
BAUD_CODES = {9600: 0, 19200: 1, 38400: 2, 57600: 3, 115200: 4}


class Card:
    tagtype = "a"
    write_size = 16

    def __init__(self, uid):
        self.uid = uid

    def login(self, sector, kinds, key):
        return False

    def read(self, block, auth):
        return None

    def write(self, block, data, auth):
        return False


class MifareClassic1k(Card):
    def __init__(self, uid):
        super().__init__(uid)
        self.blocks = [bytearray(16) for _ in range(64)]
        bcc = uid[0] ^ uid[1] ^ uid[2] ^ uid[3]
        self.blocks[0][:5] = uid + bytes([bcc])
        self.blocks[0][5:8] = b"\x08\x04\x00"
        for s in range(16):
            self.blocks[s * 4 + 3][:] = TRANSPORT["AA"][1] + b"\xFF\x07\x80\x69" + TRANSPORT["BB"][1]

    def login(self, sector, kinds, key):
        if sector >= 16:
            return False
        trailer = self.blocks[sector * 4 + 3]
        return ("A" in kinds and trailer[:6] == key) or ("B" in kinds and trailer[10:] == key)

    def read(self, block, auth):
        if block >= 64 or auth != block // 4:
            return None
        data = bytes(self.blocks[block])
        # Key A of a sector trailer never reads back.
        return bytes(6) + data[6:] if block % 4 == 3 else data

    def write(self, block, data, auth):
        if block == 0 or block >= 64 or auth != block // 4 or len(data) != 16:
            return False
        self.blocks[block][:] = data
        return True

    def value(self, block, auth):
        d = self.read(block, auth)
        if d is None or block % 4 == 3:
            return None
        v, inv, v2 = d[0:4], d[4:8], d[8:12]
        if v != v2 or bytes(b ^ 0xFF for b in v) != inv or d[12:] != b"\x00\xFF\x00\xFF":
            return None
        return int.from_bytes(v, "little")

    def write_value(self, block, value, auth):
        v = (value & 0xFFFFFFFF).to_bytes(4, "little")
        inv = bytes(b ^ 0xFF for b in v)
        return block % 4 != 3 and self.write(block, v + inv + v + b"\x00\xFF\x00\xFF", auth)


class Ultralight(Card):
    def __init__(self, uid):
        super().__init__(uid)
        self.pages = [bytearray(4) for _ in range(16)]
        self.pages[0][:] = uid[0:3] + bytes([0x88 ^ uid[0] ^ uid[1] ^ uid[2]])
        self.pages[1][:] = uid[3:7]
        self.pages[2][0] = uid[3] ^ uid[4] ^ uid[5] ^ uid[6]

    def read(self, page, auth):
        if page >= 16:
            return None
        return b"".join(bytes(self.pages[(page + i) % 16]) for i in range(4))

    def write(self, page, data, auth):
        if page < 2 or page >= 16 or len(data) not in (4, 16):
            return False
        self.pages[page][:] = data[:4]
        return True


class Vicinity(Card):
    """An ISO 15693 or SRX tag: blocks of four bytes."""
    write_size = 4

    def __init__(self, uid, tagtype, count):
        super().__init__(uid)
        self.tagtype = tagtype
        self.blocks = [bytearray(4) for _ in range(count)]
        self.afi = 0

    def read(self, block, auth):
        return bytes(self.blocks[block]) if block < len(self.blocks) else None

    def write(self, block, data, auth):
        if block >= len(self.blocks) or len(data) != 4:
            return False
        self.blocks[block][:] = data
        return True


class DESFire(Card):
    """Answers each native command with status 00 and the command's own parameters."""

    def transport(self, data):
        return b"\x00" + data[1:]


def make_card(spec):
    kind, _, uid = spec.partition(":")
    defaults = {"mifare1k": "3A4B5C6D", "ultralight": "04A1B2C3D4E5F6",
                "iso15693": "E004010012345678", "srx": "D002180011223344",
                "desfire": "04112233445566"}
    uid = bytes.fromhex(uid or defaults[kind])
    if kind == "mifare1k":
        return MifareClassic1k(uid)
    if kind == "ultralight":
        return Ultralight(uid)
    if kind == "iso15693":
        return Vicinity(uid, "v", ISO15693_BLOCKS.get((uid[1], uid[2]), 28))
    if kind == "srx":
        return Vicinity(uid, "s", SRX_BLOCKS.get(uid[2] >> 2, 16))
    return DESFire(uid)


class Reader:
    def __init__(self, args):
        self.module, self.version = args.module, args.version
        self.cards = [make_card(c) for c in args.card]
        self.eeprom = bytearray(256)
        self.eeprom[0:5] = bytes.fromhex(args.device_id)
        self.eeprom[6] = self.eeprom[12] = BAUD_CODES.get(args.baud, 0)
        self.eeprom[14] = 0x17       # ISO 14443 A and B, SRX, ISO 15693
        self.eeprom[240] = 0x03      # picopass and FeliCa on MifareNFC readers
        self.eeprom[254] = 0x01      # picopass on MultiISO readers
        self.station = args.station
        self.classic_keys = [bytes(6)] * 64
        self.des_keys = [bytes(16)] * 16
        self.gpio = [0, 0, 0, 0]
        self.leds = 0
        self.flags, self.registers = {}, {}
        self.reset()

    def reset(self):
        self.tagtypes = set("abvsjp")
        self.selected = None
        self.auth = None

    def version_line(self):
        return "%s %s" % (self.module, self.version)

    # Parsing: returns (length consumed, reply) or None while the command is incomplete.
    # With final set, a command whose data has stopped arriving takes the data it has.
    def parse(self, buf, final):
        c = buf[0]
        simple = {"v": self.version_line, "g": lambda: "%02X" % self.station,
                  "b": self.beep, "s": self.select, ".": self.version_line}
        if c in simple:
            return 1, simple[c]()
        if c == "x":
            self.reset()
            return 1, None if self.eeprom[19] & 0x02 else self.version_line()
        if len(buf) < 2:
            return None if not final else (1, "?")
        c2 = buf[1]
        if c == "r":
            if c2 in "pe":
                return self.fixed(buf, 4, final, lambda a: "%02X" % self.eeprom[a[0]])
            start = 2 if c2 == "b" else 1
            return self.fixed(buf, start + 2, final, lambda a: self.read(a[0]), start)
        if c == "w":
            return self.parse_write(buf, c2, final)
        if c == "o":
            if c2 in "+-":
                if len(buf) < 3:
                    return None if not final else (2, "?")
                return 3, self.tag_type(c2, buf[2], buf[:3])
            if c2 in "fg":
                table = self.flags if c2 == "f" else self.registers
                return self.fixed(buf, 6, final, lambda a: self.store(table, a))
            return 2, self.tag_type("=", c2, buf[:2])
        if c == "l":
            return self.parse_login(buf, final)
        if c in "+-":
            return self.fixed(buf, 11, final, lambda a: self.change_value(c, a), 1)
        if c == "t":
            return self.frame(buf, 1, final, self.desfire)
        if c == "e" and c2 == "t":
            return self.frame(buf, 2, final, lambda d: d + b"\x90\x00")
        if c == "e" and c2 == "i":
            if len(buf) < 4:
                return None if not final else (len(buf), "?")
            atr = "3B1096" if buf[3] == "1" else "3B00"
            return 4, atr
        if c == "i" and c2 in "wr":
            n = 6 if c2 == "w" else 4
            return self.fixed(buf, n, final, lambda a: self.gpio_cmd(c2, a))
        return 1, "?"

    def fixed(self, buf, n, final, action, start=2):
        """A command of n characters whose characters from start on are hex bytes."""
        if len(buf) < n:
            return None if not final else (len(buf), "?")
        digits = buf[start:n]
        if any(ch not in HEX for ch in digits):
            return n, "?"
        return n, action(bytes.fromhex(digits))

    def hex_run(self, buf, start, count, final):
        """Length of the hex data from start: count digits, or what is there once final."""
        n = start
        while n < len(buf) and n - start < count and buf[n] in HEX:
            n += 1
        if n - start < count and n == len(buf) and not final:
            return None
        return n

    def parse_write(self, buf, c2, final):
        if buf.startswith("wAFI"):
            return self.fixed(buf, 6, final, lambda a: self.write_afi(a[0]), 4)
        if c2 in "pe":
            return self.fixed(buf, 6, final, lambda a: self.write_eeprom(a))
        if c2 in "md":
            size = 12 if c2 == "m" else 32
            n = self.hex_run(buf, 4, size, final)
            if n is None:
                return None
            return n, self.write_key(c2, buf[2:4], buf[4:n])
        if c2 == "v":
            return self.fixed(buf, 12, final, lambda a: self.write_value(a))
        start = 2 if c2 == "b" else 1
        size = 2 * (self.selected.write_size if self.selected else 16)
        if len(buf) < start + 2:
            return None if not final else (len(buf), "?")
        n = self.hex_run(buf, start + 2, size, final)
        if n is None:
            return None
        return n, self.write(buf[start:start + 2], buf[start + 2:n])

    def parse_login(self, buf, final):
        if len(buf) < 5:
            return None if not final else (len(buf), "?")
        sector, form = buf[1:3], buf[3:5]
        if any(ch not in HEX for ch in sector + form):
            return 5, "?"
        sector = int(sector, 16)
        if form in TRANSPORT:
            if len(buf) < 6:
                return None if not final else (5, "?")
            if buf[5] == "\r":
                return 6, self.login(sector, *TRANSPORT[form])
            if form == "FF":
                return 5, "?"
            n = self.hex_run(buf, 5, 12, final)
            if n is None:
                return None
            return n, self.login(sector, form[0], bytes.fromhex(buf[5:n]))
        if form == "CC":
            n = self.hex_run(buf, 5, 32, final)
            return None if n is None else (n, "F")
        number = int(form, 16)
        if 16 <= number < 80:
            return 5, self.login(sector, "A" if number < 48 else "B", self.classic_keys[number - 16])
        return 5, "F"

    def frame(self, buf, start, final, action):
        """t and et frames: length byte, a fixed byte, then the data bytes."""
        if len(buf) < start + 4:
            return None if not final else (len(buf), "?")
        if any(ch not in HEX for ch in buf[start:start + 4]):
            return start + 4, "?"
        count = int(buf[start:start + 2], 16)
        n = self.hex_run(buf, start + 4, 2 * count, final)
        if n is None:
            return None
        data = buf[start + 4:n]
        if len(data) % 2:
            return n, "?"
        reply = action(bytes.fromhex(data))
        return n, reply if isinstance(reply, str) else reply.hex().upper()

    # Commands.
    def beep(self):
        return "%02X" % self.leds

    def select(self):
        self.auth = None
        self.selected = next((c for c in self.cards if c.tagtype in self.tagtypes), None)
        self.leds = 0x01 if self.selected else 0x00
        return self.selected.uid.hex().upper() if self.selected else "N"

    def tag_type(self, how, letter, cmd):
        if letter not in "abjvpst":
            return "?"
        types = set("abvsjp") if letter == "t" else {letter}
        if how == "=":
            self.tagtypes = types
        elif how == "+":
            self.tagtypes |= types
        else:
            self.tagtypes -= types
        return cmd.upper()

    def store(self, table, a):
        table[a[0]] = a[1]
        return "%02X" % a[1]

    def write_eeprom(self, a):
        self.eeprom[a[0]] = a[1]
        return "%02X" % a[1]

    def write_key(self, kind, addr, key):
        keys = self.classic_keys if kind == "m" else self.des_keys
        size = 6 if kind == "m" else 16
        if any(ch not in HEX for ch in addr) or int(addr, 16) >= len(keys) or len(key) != 2 * size:
            return "F"
        keys[int(addr, 16)] = bytes.fromhex(key)
        return key.upper()

    def login(self, sector, kinds, key):
        if self.selected is None:
            return "N"
        self.auth = sector if self.selected.login(sector, kinds, key) else None
        return "L" if self.auth is not None else "X"

    def read(self, block):
        if self.selected is None:
            return "N"
        data = self.selected.read(block, self.auth)
        return data.hex().upper() if data is not None else "F"

    def write(self, block, data):
        if self.selected is None:
            return "N"
        if any(ch not in HEX for ch in block) or len(data) % 2:
            return "?"
        ok = self.selected.write(int(block, 16), bytes.fromhex(data), self.auth)
        return data.upper() if ok else "F"

    def write_value(self, a):
        if not isinstance(self.selected, MifareClassic1k):
            return "N"
        value = int.from_bytes(a[1:5], "big")
        return "%08X" % value if self.selected.write_value(a[0], value, self.auth) else "F"

    def change_value(self, sign, a):
        if not isinstance(self.selected, MifareClassic1k):
            return "N"
        value = self.selected.value(a[0], self.auth)
        if value is None:
            return "F"
        value = value + int.from_bytes(a[1:5], "big") * (1 if sign == "+" else -1)
        self.selected.write_value(a[0], value, self.auth)
        return "%08X" % (value & 0xFFFFFFFF)

    def write_afi(self, afi):
        card = next((c for c in self.cards if isinstance(c, Vicinity) and c.tagtype == "v"), None)
        if card is None:
            return "N"
        card.afi = afi
        return "%02X" % afi

    def desfire(self, data):
        if not isinstance(self.selected, DESFire):
            return "N"
        return self.selected.transport(data)

    def gpio_cmd(self, how, a):
        if a[0] >= len(self.gpio):
            return "F"
        if how == "w":
            self.gpio[a[0]] = 1 if a[1] else 0
        return "%02X" % self.gpio[a[0]]

    def feed(self, text, final):
        """Answers every whole command at the front of text; returns the replies and the rest."""
        replies = []
        while text:
            if text[0] in "\r\n ":
                text = text[1:]
                continue
            result = self.parse(text, final)
            if result is None:
                break
            used, reply = result
            text = text[used:]
            if reply is not None:
                replies.append(reply + "\r\n")
        return "".join(replies), text


def registry_root():
    base = "/etc/mono/registry" if os.access("/etc/mono", os.W_OK) else os.path.expanduser("~/.mono/registry")
    return os.path.join(base, "LocalMachine", "system", "currentcontrolset")


def write_values(folder, values):
    os.makedirs(folder, exist_ok=True)
    lines = ['<value name="%s"\ntype="string">%s</value>' % kv for kv in values]
    with open(os.path.join(folder, "values.xml"), "w") as f:
        f.write("<values>\n%s\n</values>\n" % "\n".join(lines))


def register(path):
    """Enters the port as Windows does for a serial device; returns the folders to remove."""
    # Mono keeps the values of a key it has read, so each port gets keys of its own.
    root, name = registry_root(), "rfidstub-" + os.path.basename(path).lower()
    device = os.path.join(name, "reader", "0000")
    instance = os.path.join(root, "enum", device)
    write_values(instance, [("FriendlyName", "RFID reader stand-in (%s)" % path), ("Service", name)])
    write_values(os.path.join(instance, "device parameters"), [("PortName", path)])
    service = os.path.join(root, "services", name)
    write_values(os.path.join(service, "enum"), [("0", device.replace(os.sep, "\\"))])
    return [os.path.join(root, "enum", name), service]


def main():
    p = argparse.ArgumentParser(description="RFID reader stand-in on a pseudo-terminal")
    p.add_argument("path", help="where to link the pseudo-terminal, e.g. /tmp/ttyRFID0")
    p.add_argument("--module", default="MultiISO", help="first word of the version line")
    p.add_argument("--version", default="1.6", help="firmware version, major.minor")
    p.add_argument("--card", action="append", default=[], help="KIND[:UID] in the field")
    p.add_argument("--device-id", default="0123456789", help="five EEPROM ID bytes in hex")
    p.add_argument("--station", type=lambda s: int(s, 16), default=0, help="station ID in hex")
    p.add_argument("--baud", type=int, default=9600, help="baud rate kept in the EEPROM")
    p.add_argument("--register", action="store_true", help="enter the port in Mono's registry")
    args = p.parse_args()

    reader = Reader(args)
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.path):
        os.remove(args.path)
    os.symlink(os.ttyname(slave), args.path)
    cleanup = register(args.path) if args.register else []

    def stop(*_):
        os.remove(args.path)
        for folder in cleanup:
            shutil.rmtree(folder, ignore_errors=True)
        sys.exit(0)

    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)
    print("reader stand-in on %s" % args.path, flush=True)
    pending = ""
    while True:
        ready, _, _ = select.select([master], [], [], 0.2 if pending else None)
        if ready:
            pending += os.read(master, 4096).decode("latin-1")
        replies, pending = reader.feed(pending, not ready)
        if replies:
            os.write(master, replies.encode("latin-1"))


if __name__ == "__main__":
    main()
