# Stand-in for the physical card in a reader: serves a card image on vpcd (PC/SC) and marks it inserted.
# Usage: python3 stubs/card/vcard.py <image.json> [slot]   (slot 0: "Virtual PCD 00 00", port 35963; 1: "... 00 01", 35964)
import json, os, signal, socket, struct, sys, tempfile, time

image = os.path.abspath(sys.argv[1])
slot = int(sys.argv[2]) if len(sys.argv) > 2 else 0
reader = "Virtual PCD 00 %02d" % slot
cards = os.environ.get("MINIDRIVER_CARDS", os.path.join(tempfile.gettempdir(), "minidriver-cards"))
link = os.path.join(cards, reader + ".json")
PINS = {0x11: "user", 0x81: "user", 0x83: "role3", 0x84: "puk"}


def remove(*_, msg=None):
    if os.path.islink(link) and os.readlink(link) == image:
        os.remove(link)
    sys.exit(msg)


def verify(p2, data):
    path = os.path.realpath(image)
    with open(path, encoding="utf-8") as f:
        card = json.load(f)
    pin = card["pins"][PINS[p2]]
    if data:
        if pin["tries"] <= 0:
            return b"\x69\x83"
        ok = data == pin["value"].encode()
        pin["tries"] = pin["max"] if ok else pin["tries"] - 1
        with open(path + ".tmp", "w", encoding="utf-8") as f:
            json.dump(card, f, indent=2)
        os.replace(path + ".tmp", path)
        if ok:
            return b"\x90\x00"
    return bytes([0x63, 0xC0 | min(max(pin["tries"], 0), 15)])


def recv(s, n):
    b = b""
    while len(b) < n:
        c = s.recv(n - len(b))
        if not c:
            remove()
        b += c
    return b


os.makedirs(cards, exist_ok=True)
if os.path.lexists(link):
    os.remove(link)
os.symlink(image, link)
signal.signal(signal.SIGTERM, remove)
signal.signal(signal.SIGINT, remove)
for i in range(50):
    try:
        s = socket.create_connection(("127.0.0.1", 35963 + slot))
        break
    except OSError:
        if i == 49:
            remove(msg="vpcd not listening on port %d" % (35963 + slot))
        time.sleep(0.2)
print("card %s in %s" % (image, reader), flush=True)
while True:
    msg = recv(s, struct.unpack(">H", recv(s, 2))[0])
    if len(msg) == 1:
        if msg[0] != 0x04:
            continue
        with open(image, encoding="utf-8") as f:
            ans = bytes.fromhex(json.load(f)["atr"])
    elif len(msg) >= 4 and msg[1] == 0x20 and msg[3] in PINS:
        ans = verify(msg[3], msg[5:5 + msg[4]] if len(msg) > 5 else b"")
    else:
        ans = b"\x6D\x00"
    s.sendall(struct.pack(">H", len(ans)) + ans)
