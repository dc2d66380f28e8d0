#!/usr/bin/env python3
"""Test client for the native stand-ins: sends one request line, prints the reply line.

usage: client.py [--device] Name [args...]
  port: MITERIA_RPC_PORT (default 47001), or MITERIA_DEVICE_PORT (default 47002) with --device.
  exit code 0 if the reply starts with OK, else 1.
"""
import os
import socket
import sys

args = sys.argv[1:]
device = bool(args) and args[0] == "--device"
args = args[1:] if device else args
if not args:
    sys.exit(__doc__)
env, default = ("MITERIA_DEVICE_PORT", 47002) if device else ("MITERIA_RPC_PORT", 47001)
with socket.create_connection(("127.0.0.1", int(os.environ.get(env, default)))) as s:
    s.sendall((" ".join(args) + "\n").encode())
    reply = s.makefile(encoding="utf-8").readline().rstrip("\n")
print(reply)
sys.exit(0 if reply.startswith("OK") else 1)
