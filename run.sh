#!/usr/bin/env bash
# Starts the update server's stand-in and the installer, with the Windows stand-ins of stubs/bin
# (see README). "bash run.sh test" builds and runs the tests in the same setting instead.
set -e
cd "$(dirname "$0")"
bash stubs/build.sh
python3 -m http.server 8123 --bind 127.0.0.1 --directory stubs/updateserver >/dev/null 2>&1 &
trap "kill $!" EXIT
export LD_LIBRARY_PATH=$PWD/stubs/bin MONO_PATH=${MONO_PATH-$PWD/stubs/bin}
export MSI_INSTALLED_PRODUCTS=${MSI_INSTALLED_PRODUCTS-"{7299052B-02A4-4627-81F2-1818DA5D550D}"}
[ -n "$DISPLAY" ] || xvfb=(xvfb-run -a)
if [ "$1" = test ]; then
    "${xvfb[@]}" dotnet test tests
else
    dotnet build src
    "${xvfb[@]}" mono src/bin/Debug/net48/BririviaPluginInstaller.exe
fi
