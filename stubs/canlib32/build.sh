#!/usr/bin/env bash
# Builds the canlib32 stand-in (canlib32.c) into bin/libcanlib32.so with the machine's C compiler.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin
if [ ! -f bin/libcanlib32.so ] || [ canlib32.c -nt bin/libcanlib32.so ]; then
    ${CC:-cc} -shared -fPIC -O2 -Wall -Wextra -fvisibility=hidden -o bin/libcanlib32.so canlib32.c -lpthread
fi
