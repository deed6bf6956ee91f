#!/usr/bin/env bash
# Starts BootStrapper.exe under Mono with the given arguments (under Xvfb where no display is set).
# Windows' known folders are host settings: those the code reads and that are unset point to folders
# under BOOTSTRAPPER_ROOT (default: ~/.bootstrapper-root); Mono's emulated registry lives there too.
set -euo pipefail
here="$(cd "$(dirname "$0")/.." && pwd)"
exe="$here/src/bin/Debug/net48/BootStrapper.exe"
[ -f "$exe" ] || dotnet build "$here/src/Bootstrapper.csproj" -nologo -v q >&2
root="${BOOTSTRAPPER_ROOT:-$HOME/.bootstrapper-root}"
. "$here/tools/host-env.sh"
if [ -n "${DISPLAY:-}" ]; then
  exec mono "$exe" "$@"
else
  exec xvfb-run -a mono "$exe" "$@"
fi
