#!/usr/bin/env bash
# ./run.sh test    installs what is missing, builds every project and runs the tests under Xvfb
# ./run.sh example builds and starts the example (under Xvfb where no display is set)
set -e
cd "$(dirname "$0")"
need=""
command -v mono >/dev/null || need="mono-devel"
[ -e /usr/lib/libgdiplus.so ] || need="$need libgdiplus"
command -v xvfb-run >/dev/null || need="$need xvfb xauth"
command -v openbox >/dev/null || need="$need openbox"
if [ -n "$need" ]; then apt-get update && apt-get install -y $need; fi
dotnet build PopEditCtl.slnx
desktop() { xvfb-run -a -s "-screen 0 1024x768x24" sh -c 'openbox >/dev/null 2>&1 & sleep 1; "$@"' sh "$@"; }
case "$1" in
  test) desktop mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll -noappdomain ;;
  example) if [ -n "$DISPLAY" ]; then mono example/bin/Debug/net48/Example.exe; else desktop mono example/bin/Debug/net48/Example.exe; fi ;;
  *) echo "usage: ./run.sh test | example"; exit 2 ;;
esac
