#!/usr/bin/env bash
# Builds and starts the web site on the given port (default 8080): fastcgi-mono-server4 behind nginx.
set -e
port=${1:-8080}
site=$(cd "$(dirname "$0")/src/aaaa" && pwd)
run=/tmp/aaaa-$port
dotnet build -v q -nologo "$site/aaaa.csproj"
[ -f "$site/App_Data/aaaa.db" ] || sqlite3 "$site/App_Data/aaaa.db" < "$site/App_Data/schema.sql"
rm -rf "$run" && mkdir -p "$run"
sed -e "s#PORT#$port#; s#ROOT#$site#; s#RUN#$run#g" "$site/nginx.conf" > "$run/nginx.conf"
fastcgi-mono-server4 /applications=/:"$site" /socket=unix:"$run/fastcgi.sock" > "$run/fastcgi.log" 2>&1 &
trap 'kill $! 2>/dev/null' EXIT
until [ -S "$run/fastcgi.sock" ]; do sleep 0.2; done
chmod 666 "$run/fastcgi.sock"
echo "Serving http://localhost:$port/"
nginx -c "$run/nginx.conf" -g 'daemon off;'
