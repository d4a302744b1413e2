#!/usr/bin/env python3
"""Stand-in for the web pages' token service (a sign-in service). It signs a SolveZa command the
way SolveZa checks it: signature = HMAC-SHA256, in lowercase hex, of "<command>:<expires>" under
the key in the SOLVEZA_TOKEN_KEY setting, with expires in Unix seconds (UTC). It prints the
query string to add to the request.

    SOLVEZA_TOKEN_KEY=... python3 sign.py COMMAND [SECONDS_VALID, default 300]
"""
import hashlib
import hmac
import os
import sys
import time


def main():
    key = os.environ.get("SOLVEZA_TOKEN_KEY")
    if not key or len(sys.argv) < 2:
        sys.exit("usage: SOLVEZA_TOKEN_KEY=... sign.py COMMAND [SECONDS_VALID]")
    command = sys.argv[1]
    expires = str(int(time.time()) + int(sys.argv[2] if len(sys.argv) > 2 else 300))
    signature = hmac.new(key.encode("utf-8"), (command + ":" + expires).encode("utf-8"), hashlib.sha256).hexdigest()
    print("expires=%s&signature=%s" % (expires, signature))


if __name__ == "__main__":
    main()
