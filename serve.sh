#!/usr/bin/env bash
# Builds the upload handler into site/bin and serves site/ on 127.0.0.1:PORT (default 8080) with
# fastcgi-mono-server4 behind nginx, until stopped. Usage: bash serve.sh [PORT]
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-8080}
dotnet build "$here/RadSilverlightUploadHandler" -nologo -v quiet
run=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
sed -e "s|@PORT@|$port|; s|@SITE@|$here/site|; s|@SOCKET@|$run/fastcgi.sock|" "$here/nginx.conf" > "$run/nginx.conf"
fastcgi-mono-server4 --applications=/:"$here/site" --socket=unix:"$run/fastcgi.sock" &
nginx -p "$run/" -c nginx.conf -e "$run/error.log" -g "daemon off; user $(id -un);" &
echo "Serving $here/site on http://127.0.0.1:$port/"
wait -n
