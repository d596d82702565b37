#!/usr/bin/env bash
# Builds the library and serves this example site on http://127.0.0.1:${PORT:-8080}/chart.ashx
set -e
here=$(cd "$(dirname "$0")" && pwd)
cd "$here/.."
command -v mono >/dev/null || { apt-get update && apt-get install -y mono-devel libgdiplus libmono-i18n-cjk4.0-cil fonts-dejavu-core; }
dotnet build src/CoreClassLibrary.csproj -c Release -o "$here/bin"
dotnet build stubs/WebHost/WebHost.csproj -c Release -o "$here/bin"
exec mono "$here/bin/WebHost.exe" "$here" "${PORT:-8080}"
