# Sourced by run.sh and test.sh. Windows' known folders are host settings: those the code reads and that
# are unset point to folders under $root; Mono's emulated registry (MONO_REGISTRY_PATH) lives there too.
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
# the Windows version is read from the file version of %windir%\System32\kernel32.dll (a stand-in)
mkdir -p "$windir/System32"
cp "$(dirname "${BASH_SOURCE[0]}")/../stubs/WindowsSystemFiles/bin/Debug/net48/kernel32.dll" "$windir/System32/"
set_dir TEMP "$root/Temp"
set_dir TMP "$root/Temp"
set_dir MONO_REGISTRY_PATH "$root/registry"
# Windows programs the code starts (cmd.exe, netsh.exe, ...): the stand-in stubs/WindowsPrograms, copied under each
# name in its names.txt (relative to windir), System32 first on PATH; it records its calls in $windir/host-calls.log.
stand_in="$(dirname "${BASH_SOURCE[0]}")/../stubs/WindowsPrograms"
while read -r name; do
  case "$name" in ""|"#"*) continue ;; esac
  mkdir -p "$windir/$(dirname "$name")"
  cp "$stand_in/bin/Debug/net48/WindowsPrograms.exe" "$windir/$name"
done < "$stand_in/names.txt"
export PATH="$windir/System32:$PATH"
export TMPDIR="$TEMP" MONO_IOMAP=all
