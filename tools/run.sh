#!/usr/bin/env bash
# Starts BootStrapper.exe under Mono with the given arguments (under Xvfb where no display is set).
# Windows' known folders are host settings: those the code reads and that are unset point to folders
# under BOOTSTRAPPER_ROOT (default: ~/.bootstrapper-root); Mono's emulated registry lives there too.
set -euo pipefail
here="$(cd "$(dirname "$0")/.." && pwd)"
exe="$here/src/bin/Debug/net48/BootStrapper.exe"
[ -f "$exe" ] || dotnet build "$here/src/Bootstrapper.csproj" -nologo -v q >&2
root="${BOOTSTRAPPER_ROOT:-$HOME/.bootstrapper-root}"
set_dir() { local name="$1" dir="$2"; if [ -z "${!name:-}" ]; then export "$name=$dir"; fi; mkdir -p "${!name}"; }
set_dir ProgramFiles "$root/Program Files"
set_dir ProgramW6432 "$root/Program Files"
set_dir CommonProgramFiles "$root/Program Files/Common Files"
set_dir CommonProgramW6432 "$root/Program Files/Common Files"
set_dir ProgramData "$root/ProgramData"
set_dir ALLUSERSPROFILE "$root/ProgramData"
set_dir windir "$root/Windows"
set_dir WINDIR "$root/Windows"
# the code searches %WINDIR%\assembly (the assembly cache) for the MATLAB install-service assembly
mkdir -p "$WINDIR/assembly"
set_dir SystemRoot "$root/Windows"
set_dir TEMP "$root/Temp"
set_dir TMP "$root/Temp"
set_dir MONO_REGISTRY_PATH "$root/registry"
# Windows programs the code starts (cmd.exe, netsh.exe, ...): the stand-in stubs/WindowsPrograms, copied
# under each name in its names.txt (relative to windir) and first on PATH; it records calls in $windir/host-calls.log.
while read -r name; do
  case "$name" in ""|"#"*) continue ;; esac
  mkdir -p "$windir/$(dirname "$name")"
  cp "$(dirname "$exe")/WindowsPrograms.exe" "$windir/$name"
done < "$here/stubs/WindowsPrograms/names.txt"
export PATH="$windir/System32:$PATH"
export TMPDIR="$TEMP" MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then
  exec mono "$exe" "$@"
else
  exec xvfb-run -a mono "$exe" "$@"
fi
