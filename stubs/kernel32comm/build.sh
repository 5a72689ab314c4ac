#!/bin/sh
# Builds libkernel32comm.so, the kernel32 comm stand-in, with the machine's C compiler (when the source is newer).
cd "$(dirname "$0")"
[ libkernel32comm.so -nt kernel32comm.c ] || gcc -shared -fPIC -O2 -Wall -o libkernel32comm.so kernel32comm.c
