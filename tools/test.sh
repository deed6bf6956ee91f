#!/usr/bin/env bash
# Installs Mono, libgdiplus, Xvfb and xdotool from Debian's packages where missing, builds with the .NET SDK,
# runs the xunit tests under Mono (and Xvfb where no display is set) and prints "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null || ! command -v xdotool >/dev/null || ! ldconfig -p | grep -q libgdiplus || ! ldconfig -p | grep -q libsqlite3.so.0; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete libgdiplus xvfb xauth xdotool libsqlite3-0
fi
dotnet build tests/Tests.csproj -c Debug -nologo -v q
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
out=tests/bin/Debug/net48
results="$(mktemp -d)/results.xml"
# each run gets fresh Windows folders and a fresh registry
root="$(mktemp -d)"
. tools/host-env.sh
status=0
if [ -n "${DISPLAY:-}" ]; then
  mono "$runner" "$out/Tests.dll" -xml "$results" -noshadow "$@" || status=$?
else
  xvfb-run -a mono "$runner" "$out/Tests.dll" -xml "$results" -noshadow "$@" || status=$?
fi
python3 - "$results" <<'PY'
import sys, xml.etree.ElementTree as ET
root = ET.parse(sys.argv[1]).getroot()
total = sum(int(a.get("total", 0)) for a in root.iter("assembly"))
failed = sum(int(a.get("failed", 0)) + int(a.get("errors", 0)) for a in root.iter("assembly"))
passed = sum(int(a.get("passed", 0)) for a in root.iter("assembly"))
print(f"{passed} passed, {failed} failed")
sys.exit(1 if failed or total == 0 else 0)
PY
exit $status
