#!/usr/bin/env bash
# Builds the stand-ins into stubs/bin, which is not committed: kernel32 and msi with gcc, the three
# DirectX assemblies with mcs.
set -e
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -o bin/libkernel32.so kernel32.c
gcc -shared -fPIC -o bin/libmsi.so msi.c
for a in Microsoft.DirectX Microsoft.DirectX.Direct3D; do
    mcs -nologo -target:library -out:bin/$a.dll DirectX.cs
done
mcs -nologo -target:library -d:D3DX -out:bin/Microsoft.DirectX.Direct3DX.dll DirectX.cs
