# Stand-in for the issuing CA's certificate renewal web service (HTTPS POST /qcav3/def/{endpoint}, JSON in and out)
# and for its operator, who issues verified requests. OTPs go to W/ca.log instead of SMS/e-mail.
# Usage: python3 stubs/ca/ca_service.py serve [port] | issue <RequestId> | otp <RequestId>
import base64, contextlib, datetime, fcntl, hashlib, json, os, re, secrets, socket, ssl, subprocess, sys, tempfile, threading, time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from cryptography import x509
from cryptography.x509.oid import NameOID
from cryptography.hazmat.primitives import hashes, serialization as ser

W = os.environ.get("BRABEZO_WORK", "/tmp/brabezo")
STATE = os.path.join(W, "ca-state.json")
OTP_LIFE = 600  # seconds
MAX_TRIES = 3
# SignedMessageBuilder's text: "CN=<cn>, SNCer=<serial hex>, <DateTime.UtcNow "o">"
MESSAGE = re.compile(r"CN=(.*), SNCer=([0-9A-Fa-f]+), \d{4}-\d\d-\d\dT\d\d:\d\d:\d\d(\.\d+)?Z")
FIELDS = ("Ime", "Prezime", "JMBG", "MaticniBroj", "PIB", "Email", "JIK", "DuzinaTrajanja", "SifraUredjaja", "Jezik")


class Fail(Exception):
    pass


def path(name):
    return os.path.join(W, name)


def log(text):
    line = datetime.datetime.now().strftime("%Y-%m-%d %H:%M:%S ") + text
    print(line, flush=True)
    with open(path("ca.log"), "a", encoding="utf-8") as f:
        f.write(line + "\n")


@contextlib.contextmanager
def state():
    """Locked read-modify-write of W/ca-state.json (flock on W serialises threads and the operator command)."""
    fd = os.open(W, os.O_RDONLY)
    try:
        fcntl.flock(fd, fcntl.LOCK_EX)
        try:
            with open(STATE, encoding="utf-8") as f:
                st = json.load(f)
        except FileNotFoundError:
            st = {"next": 1, "requests": {}}
        yield st
        with open(STATE + ".tmp", "w", encoding="utf-8") as f:
            json.dump(st, f, indent=1)
        os.replace(STATE + ".tmp", STATE)
    finally:
        os.close(fd)


def ca_cert():
    with open(path("ca.crt"), "rb") as f:
        return x509.load_pem_x509_certificate(f.read())


def hexserial(cert):
    return "%X" % cert.serial_number


def signer(message, not_eligible="Unauthorized"):
    """Verifies the CMS SignedMessage and returns its signer's certificate."""
    with tempfile.TemporaryDirectory() as d:
        try:
            der = base64.b64decode(message, validate=True)
        except Exception:
            raise Fail("Unauthorized", "SignedMessage is not base64")
        p = subprocess.run(["openssl", "cms", "-verify", "-noverify", "-binary", "-inform", "DER",
                            "-signer", os.path.join(d, "signer.pem")], input=der, capture_output=True)
        if p.returncode != 0:
            raise Fail("Unauthorized", "SignedMessage signature is not valid")
        with open(os.path.join(d, "signer.pem"), "rb") as f:
            cert = x509.load_pem_x509_certificate(f.read())
    try:
        cert.verify_directly_issued_by(ca_cert())
    except Exception:
        raise Fail(not_eligible, "signer certificate is not issued by " + ca_cert().subject.rfc4514_string())
    now = datetime.datetime.now(datetime.timezone.utc)
    if not cert.not_valid_before_utc <= now <= cert.not_valid_after_utc:
        raise Fail(not_eligible, "signer certificate is not valid now (until %s)" % cert.not_valid_after_utc)
    m = MESSAGE.fullmatch(p.stdout.decode("utf-8", "replace"))
    cns = [a.value for a in cert.subject.get_attributes_for_oid(NameOID.COMMON_NAME)]
    if not m or int(m.group(2), 16) != cert.serial_number or m.group(1) not in cns:
        raise Fail("Unauthorized", "SignedMessage content does not name its signer")
    return cert


def same_cert(cert, req, with_thumbprint):
    try:
        ok = int(str(req.get("SerijskiBrojSertifikata")), 16) == cert.serial_number
    except ValueError:
        ok = False
    thumb = hashlib.sha1(cert.public_bytes(ser.Encoding.DER)).hexdigest().upper()
    if not ok or (with_thumbprint and str(req.get("ThumbprintSertifikata")).upper() != thumb):
        raise Fail("Unauthorized", "SerijskiBrojSertifikata/ThumbprintSertifikata differ from the SignedMessage signer")


def live(r):
    if r["status"] in ("verified", "issued"):
        return True
    return r["status"] == "otp" and r["tries"] < MAX_TRIES and time.time() - r["otp_time"] < OTP_LIFE


def live_request(st, cert):
    for rid, r in st["requests"].items():
        if r["serial"] == hexserial(cert) and live(r):
            return int(rid), r
    return None, None


def request_of(st, req, cert):
    r = st["requests"].get(str(req.get("RequestId")))
    if r is None:
        raise Fail("NotFound", "no request %s" % req.get("RequestId"))
    if r["serial"] != hexserial(cert):
        raise Fail("Unauthorized", "request %s belongs to another certificate" % req.get("RequestId"))
    return r


def check_request(req, st):
    cert = signer(req.get("SignedMessage"))
    same_cert(cert, req, True)
    rid, r = live_request(st, cert)
    if r is None:
        return {"Result": "OK", "Status": "NoRequest"}
    if r["status"] == "issued":
        return {"Result": "OK", "Status": "Issued", "RequestId": rid, "Certificate": r["cert"]}
    return {"Result": "OK", "Status": "Pending", "RequestId": rid}


def add_request(req, st):
    cert = signer(req.get("SignedMessage"), "CertificateNotEligible")
    same_cert(cert, req, False)
    try:
        text = str(req.get("PKCS10")).strip()
        if text.startswith("-----"):
            csr = x509.load_pem_x509_csr(text.encode())
        else:
            csr = x509.load_der_x509_csr(base64.b64decode(text))
        valid = csr.is_signature_valid
    except Exception:
        valid = False
    if not valid:
        raise Fail("InvalidPKCS10", "PKCS10 cannot be parsed or its signature is not valid")
    rid, r = live_request(st, cert)
    if r is not None:
        raise Fail("DuplicateRequest", "request %d for this certificate is still open" % rid)
    rid = st["next"]
    st["next"] = rid + 1
    otp = "%06d" % secrets.randbelow(10 ** 6)
    st["requests"][str(rid)] = {"serial": hexserial(cert), "status": "otp", "otp": otp, "otp_time": time.time(), "tries": 0,
                                "csr": csr.public_bytes(ser.Encoding.PEM).decode(),
                                "data": {k: req.get(k) for k in FIELDS}}
    log("OTP %s for request %d sent to %s (SMS/e-mail, language %s)" % (otp, rid, req.get("Email"), req.get("Jezik")))
    return {"Result": "OK", "RequestId": rid}


def check_otp(req, st):
    cert = signer(req.get("SignedMessage"))
    r = request_of(st, req, cert)
    if r["status"] != "otp":
        raise Fail("AlreadyVerified", "OTP of this request was already verified")
    if r["tries"] >= MAX_TRIES:
        raise Fail("TooManyAttempts", "OTP was entered wrongly %d times" % MAX_TRIES)
    if time.time() - r["otp_time"] > OTP_LIFE:
        raise Fail("Expired", "OTP is older than %d minutes" % (OTP_LIFE // 60))
    if str(req.get("OTP")) != r["otp"]:
        r["tries"] += 1
        if r["tries"] >= MAX_TRIES:
            raise Fail("TooManyAttempts", "OTP was entered wrongly %d times" % MAX_TRIES)
        return {"Result": "WrongOTP", "AttemptsRemaining": MAX_TRIES - r["tries"]}
    r["status"] = "verified"
    return {"Result": "OK"}


def accepted(req, st):
    cert = signer(req.get("SignedMessage"))
    same_cert(cert, req, True)
    r = st["requests"].get(str(req.get("RequestId")))
    if r is None or r["serial"] != hexserial(cert) or r["status"] != "issued":
        raise Fail("NotFound", "no issued request %s for this certificate" % req.get("RequestId"))
    r["status"] = "done"
    return {"Result": "OK"}


ENDPOINTS = {"CheckCertificateReissueRequestKESPKCS10": check_request,
             "AddCertificateRequestRenewPKCS10KESOTP": add_request,
             "CheckOTPCodeForRenewPKCS10KES": check_otp,
             "CertificateReissueRequestKESPKCS10Accepted": accepted}


def short(d):
    if not isinstance(d, dict):
        return json.dumps(d)
    return json.dumps({k: v[:20] + "...(%d chars)" % len(v) if isinstance(v, str) and len(v) > 60 else v
                       for k, v in d.items()})


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0))
        m = re.fullmatch(r"/qcav3/def/(\w+)", self.path)
        fn = ENDPOINTS.get(m.group(1)) if m else None
        if fn is None:
            log("%s POST %s -> 404" % (self.client_address[0], self.path))
            self.send_error(404)
            return
        try:
            req = json.loads(body)
            log("%s POST %s %s" % (self.client_address[0], m.group(1), short(req)))
            with state() as st:
                try:
                    answer = fn(req, st)
                except Fail as e:
                    answer = {"Result": e.args[0], "Detail": e.args[1]}
        except Exception as e:
            answer = {"Result": "BadRequest", "Detail": "%s: %s" % (type(e).__name__, e)}
        log("  -> %s" % short(answer))
        data = json.dumps(answer).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass


def serve(port):
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(path("tls.crt"), path("tls.key"))
    servers = []
    # "localhost" may resolve to 127.0.0.1 or ::1 (depends on /etc/hosts): listen on both loopbacks.
    for family, host in ((socket.AF_INET, "127.0.0.1"), (socket.AF_INET6, "::1")):
        try:
            s = type("Server", (ThreadingHTTPServer,), {"address_family": family})((host, port), Handler)
        except OSError as e:
            log("cannot listen on [%s]:%d: %s" % (host, port, e))
            continue
        s.socket = ctx.wrap_socket(s.socket, server_side=True, do_handshake_on_connect=False)
        servers.append(s)
        log("listening on https://[%s]:%d/qcav3/def/ (state %s)" % (host, port, STATE))
    for s in servers[1:]:
        threading.Thread(target=s.serve_forever, daemon=True).start()
    servers[0].serve_forever()


def issue(rid):
    with open(path("ca.key"), "rb") as f:
        key = ser.load_pem_private_key(f.read(), None)
    with state() as st:
        r = st["requests"].get(rid)
        if r is None or r["status"] != "verified":
            sys.exit("request %s cannot be issued: %s" % (rid, r["status"] if r else "not found"))
        csr = x509.load_pem_x509_csr(r["csr"].encode())
        now = datetime.datetime.now(datetime.timezone.utc)
        cdp = x509.DistributionPoint([x509.UniformResourceIdentifier("http://localhost/crl/testca.crl")], None, None, None)
        cert = (x509.CertificateBuilder().subject_name(csr.subject).issuer_name(ca_cert().subject)
                .public_key(csr.public_key()).serial_number(x509.random_serial_number())
                .not_valid_before(now).not_valid_after(now + datetime.timedelta(days=730))
                .add_extension(x509.KeyUsage(True, True, False, False, False, False, False, False, False), True)
                .add_extension(x509.CRLDistributionPoints([cdp]), False)
                .sign(key, hashes.SHA256()))
        r["cert"] = base64.b64encode(cert.public_bytes(ser.Encoding.DER)).decode()
        r["status"] = "issued"
    log("operator issued request %s: serial %s, %s" % (rid, hexserial(cert), cert.subject.rfc4514_string()))


def main(args):
    os.makedirs(W, exist_ok=True)
    if args[:1] == ["serve"]:
        serve(int(args[1]) if len(args) > 1 else 443)
    elif args[:1] == ["issue"] and len(args) == 2:
        issue(args[1])
    elif args[:1] == ["otp"] and len(args) == 2:
        with state() as st:
            print(st["requests"].get(args[1], {}).get("otp", "no such request"))
    else:
        sys.exit("usage: ca_service.py serve [port] | issue <RequestId> | otp <RequestId>")


if __name__ == "__main__":
    main(sys.argv[1:])
