# Test helper: an SMTP server with STARTTLS on 127.0.0.1 that keeps what it receives in a maildir and accepts the
# login renleren / segredo.
# TLS 1.0 and low security levels are allowed because Mono 6.8's TLS client offers nothing newer that OpenSSL 3 accepts.
import ssl
import sys
import time

from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult

port, maildir, cert, key = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.minimum_version = ssl.TLSVersion.TLSv1
context.set_ciphers("DEFAULT:@SECLEVEL=0")
context.load_cert_chain(cert, key)


def authenticate(server, session, envelope, mechanism, auth_data):
    return AuthResult(success=(auth_data.login, auth_data.password) == (b"renleren", b"segredo"), handled=False)


Controller(Mailbox(maildir), hostname="127.0.0.1", port=port, tls_context=context, authenticator=authenticate).start()
while True:
    time.sleep(60)
