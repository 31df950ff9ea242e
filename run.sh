#!/usr/bin/env bash
# Starts the update server's stand-in and the installer (see README). "bash run.sh test"
# builds and runs the tests in the same setting instead.
set -e
cd "$(dirname "$0")"
python3 -m http.server 8123 --bind 127.0.0.1 --directory stubs/updateserver >/dev/null 2>&1 &
trap "kill $!" EXIT
[ -n "$DISPLAY" ] || xvfb=(xvfb-run -a)
if [ "$1" = test ]; then
    "${xvfb[@]}" dotnet test tests
else
    dotnet build src
    "${xvfb[@]}" mono src/bin/Debug/net48/BririviaPluginInstaller.exe
fi
