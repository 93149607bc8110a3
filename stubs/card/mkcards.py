# Stand-in for the issuing CA and the personalised cards: writes the test CA, the TLS cert and the card images.
# Usage: python3 stubs/card/mkcards.py [--force]
import base64, datetime, ipaddress, json, os, secrets, sys, zlib
from cryptography import x509
from cryptography.x509.oid import NameOID, ExtendedKeyUsageOID, ObjectIdentifier
from cryptography.hazmat.primitives import hashes, serialization as ser
from cryptography.hazmat.primitives.asymmetric import rsa
from cryptography.hazmat.primitives.serialization import pkcs12

W = os.environ.get("BRABEZO_WORK", "/tmp/brabezo")
HERE = os.path.dirname(os.path.abspath(__file__))
DATA = json.load(open(os.path.join(HERE, "../../src/BRABEZO/Resources/SmartCardData.json"), encoding="utf-8-sig"))
FORCE = "--force" in sys.argv
NOW = datetime.datetime.now(datetime.timezone.utc)
# id, type, key bits, given name, surname, 2.5.4.97 value
CARDS = [("qscd4096", "IDPrime 940", 4096, "Petar", "Petrovic", "VATRS-101234567"),
         ("qscd2048", "IDPrime 940", 2048, "Milica", "Jovanovic", "VATRS-102345678"),
         ("sscd", "IDPrime 930", 2048, "Nikola", "Nikolic", "MB:RS-12345678"),
         ("idprime830b", "IDPrime 830-revB", 2048, "Jelena", "Markovic", "VATRS-103456789")]


def path(*p):
    return os.path.join(W, *p)


def write(p, data):
    with open(p + ".tmp", "wb") as f:
        f.write(data)
    os.replace(p + ".tmp", p)
    print(p)


def pem_key(k):
    return k.private_bytes(ser.Encoding.PEM, ser.PrivateFormat.PKCS8, ser.NoEncryption())


def issue(subject, pub, ca_key, issuer, exts):
    b = (x509.CertificateBuilder().subject_name(subject).issuer_name(issuer).public_key(pub)
         .serial_number(x509.random_serial_number())
         .not_valid_before(NOW - datetime.timedelta(days=1)).not_valid_after(NOW + datetime.timedelta(days=730)))
    for e, crit in exts:
        b = b.add_extension(e, crit)
    return b.sign(ca_key, hashes.SHA256())


def digits(n):
    return "".join(secrets.choice("0123456789") for _ in range(n))


os.makedirs(path("cards"), exist_ok=True)
if FORCE or not (os.path.exists(path("ca.crt")) and os.path.exists(path("ca.key"))):
    ca_key = rsa.generate_private_key(65537, 2048)
    ca_name = x509.Name([x509.NameAttribute(NameOID.COMMON_NAME, "Test ESS IQCA"),
                         x509.NameAttribute(NameOID.ORGANIZATION_NAME, "Test CA"),
                         x509.NameAttribute(NameOID.COUNTRY_NAME, "RS")])
    ca = issue(ca_name, ca_key.public_key(), ca_key, ca_name,
               [(x509.BasicConstraints(True, None), True),
                (x509.KeyUsage(False, False, False, False, False, True, True, False, False), True)])
    write(path("ca.key"), pem_key(ca_key))
    write(path("ca.crt"), ca.public_bytes(ser.Encoding.PEM))
    FORCE = True  # everything issued by an old CA is stale now
ca_key = ser.load_pem_private_key(open(path("ca.key"), "rb").read(), None)
ca = x509.load_pem_x509_certificate(open(path("ca.crt"), "rb").read())

if FORCE or not (os.path.exists(path("tls.crt")) and os.path.exists(path("tls.key"))):
    k = rsa.generate_private_key(65537, 2048)
    c = issue(x509.Name([x509.NameAttribute(NameOID.COMMON_NAME, "localhost")]), k.public_key(), ca_key, ca.subject,
              [(x509.SubjectAlternativeName([x509.DNSName("localhost"),
                                             x509.IPAddress(ipaddress.ip_address("127.0.0.1"))]), False),
               (x509.ExtendedKeyUsage([ExtendedKeyUsageOID.SERVER_AUTH]), False)])
    write(path("tls.key"), pem_key(k))
    write(path("tls.crt"), c.public_bytes(ser.Encoding.PEM))

b64 = lambda b: base64.b64encode(b).decode()
enc = (ser.PrivateFormat.PKCS12.encryption_builder().kdf_rounds(2048)
       .key_cert_algorithm(pkcs12.PBES.PBESv1SHA1And3KeyTripleDESCBC).hmac_hash(hashes.SHA1()).build(b"1234"))
for cid, ctype, bits, given, sur, org in CARDS:
    img, cer, pfx = [path("cards", cid + e) for e in (".json", ".cer", ".pfx")]
    new = FORCE or not os.path.exists(img)
    if not new and os.path.exists(cer) and os.path.exists(pfx):
        continue
    if not new:
        # keep the image (PIN state); take key and certificate of its default container for .cer/.pfx
        image = json.load(open(img, encoding="utf-8"))
        i = image["defaultContainer"]
        k = ser.load_der_private_key(base64.b64decode([c for c in image["containers"] if c["index"] == i][0]["key"]), None)
        der = zlib.decompress(base64.b64decode(image["files"]["mscp/ksc%02x" % i])[4:])
        cert = x509.load_der_x509_certificate(der)
    else:
        k = rsa.generate_private_key(65537, bits)
        subj = x509.Name([x509.NameAttribute(NameOID.COUNTRY_NAME, "RS"),
                          x509.NameAttribute(NameOID.ORGANIZATIONAL_UNIT_NAME, "ESUFL" + digits(12)),
                          x509.NameAttribute(ObjectIdentifier("2.5.4.97"), org),
                          x509.NameAttribute(NameOID.SERIAL_NUMBER, "PNORS-" + digits(13)),
                          x509.NameAttribute(NameOID.EMAIL_ADDRESS, (given + "." + sur + "@example.rs").lower()),
                          x509.NameAttribute(NameOID.COMMON_NAME, given + " " + sur),
                          x509.NameAttribute(NameOID.SURNAME, sur),
                          x509.NameAttribute(NameOID.GIVEN_NAME, given)])
        cdp = x509.DistributionPoint([x509.UniformResourceIdentifier("http://localhost/crl/testca.crl")], None, None, None)
        cert = issue(subj, k.public_key(), ca_key, ca.subject,
                     [(x509.KeyUsage(True, True, False, False, False, False, False, False, False), True),
                      (x509.CRLDistributionPoints([cdp]), False)])
        der = cert.public_bytes(ser.Encoding.DER)
        serial = secrets.token_hex(8).upper()
        idx = DATA["Containers"][ctype] - 1 if cid == "sscd" else 0
        ksc = bytes([1, 0, len(der) & 0xFF, len(der) >> 8]) + zlib.compress(der)
        image = {"type": ctype, "atr": DATA["T0"].get(ctype) or DATA["T1"][ctype], "serial": serial,
                 "pins": {"user": {"value": "1234", "tries": 5, "max": 5},
                          "role3": {"value": "1234", "tries": 5, "max": 5},
                          "puk": {"value": "12345678", "tries": 3, "max": 3}},
                 "files": {"mscp/ksc%02x" % idx: b64(ksc)},
                 "containers": [{"index": idx, "name": ("CERTN" if cid == "sscd" else "CERT") + serial,
                                 "keySpec": "AT_KEYSIG",
                                 "key": b64(k.private_bytes(ser.Encoding.DER, ser.PrivateFormat.PKCS8, ser.NoEncryption()))}],
                 "defaultContainer": idx}
        write(img, json.dumps(image, indent=2).encode())
    if new or not os.path.exists(cer):
        write(cer, der)
    if new or not os.path.exists(pfx):
        # only the card's certificate: Mono's certmgr -importKey gives the key to the first certificate
        write(pfx, pkcs12.serialize_key_and_certificates(cid.encode(), k, cert, None, enc))
