#!/usr/bin/env bash
# Writes the sample installation set of the tests (tests/Support/InstallationSet.cs) into the given folder.
set -euo pipefail
here="$(cd "$(dirname "$0")/.." && pwd)"
folder="$(realpath -m "$1")"
tests="$here/tests/bin/Debug/net48/Tests.dll"
[ -f "$tests" ] || dotnet build "$here/tests/Tests.csproj" -nologo -v q >&2
csharp -r:/usr/lib/mono/4.5/Mono.Data.Sqlite.dll -e "var write = System.Reflection.Assembly.LoadFrom(\"$tests\")
  .GetType(\"torneTec.SetupGen.Bootstrapper.Tests.Support.InstallationSet\").GetMethod(\"Write\");
  var args = System.Array.ConvertAll(write.GetParameters(), p => p.DefaultValue); args[0] = \"$folder\"; write.Invoke(null, args);" >/dev/null
