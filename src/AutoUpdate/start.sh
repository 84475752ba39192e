#!/usr/bin/env bash
# Starts AutoUpd as the server product would: makes an install folder from the build output
# (dotnet build first) with Webcafe.mdb made from stubs/schema.sql, an AppDataPath folder with its
# Log folder, and WebcafeUpdate.zip of the stand-ins for the product's programs; serves the zip on
# 127.0.0.1 and runs the updater on the display there is, or under xvfb-run where there is none.
# Usage: start.sh [folder] (a new temporary one by default); VERSION and PORT may be set.
set -eu
root=$(cd "$(dirname "$0")/../.." && pwd)
dir=${1:-$(mktemp -d)}
port=${PORT:-8765}
mkdir -p "$dir/install" "$dir/appdata/Log" "$dir/www" "$dir/update"
cp -r "$root/src/AutoUpdate/bin/Debug/net48/." "$dir/install/"
rm -f "$dir/install/Webcafe.mdb"
sqlite3 "$dir/install/Webcafe.mdb" < "$root/stubs/schema.sql"
cp "$root/stubs/ProductStandIn/bin/Debug/net48/Update.exe" "$dir/update/Update.exe"
cp "$root/stubs/ProductStandIn/bin/Debug/net48/Update.exe" "$dir/update/WebcafeServer.exe"
(cd "$dir/update" && python3 -m zipfile -c "$dir/www/WebcafeUpdate.zip" Update.exe WebcafeServer.exe)
python3 -m http.server --bind 127.0.0.1 --directory "$dir/www" "$port" > "$dir/http.log" 2>&1 &
server=$!
trap 'kill $server' EXIT
echo "install folder: $dir/install; log: $dir/appdata/Log"
[ -n "${DISPLAY:-}" ] && run= || run="xvfb-run -a"
cd "$dir/install"
MONO_IOMAP=all $run mono AutoUpd.exe "AppDataPath,$dir/appdata|DownloadPath,http://127.0.0.1:$port/WebcafeUpdate.zip|VersionNo,${VERSION:-3.0.1}|UseDownloadedVersion,false"
