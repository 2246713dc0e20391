#!/bin/bash
# Starts SqlMyTunesMC with its stand-ins: the SQL Server stand-in on 127.0.0.1:14330 (login sa,
# password from SQL_PASSWORD, data in stubs/SqlServer/bin/data, user procedures from stubs/SqlServer/*.sql),
# the update list on 127.0.0.1:8765, and the MC stand-in over MC_LIBRARY_FILE (default: the
# program's MCLibrary.xml, made from stubs/MediaCenter/Library.xml when missing).
# Arguments go to the program (/sync /exit /execute).
cd "$(dirname "$0")/.."
EXE=src/bin/Debug/net48/SqlMyTunesMC.exe
SQL=stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll
[ -f "$EXE" ] || dotnet build src/SqlMyTunesMC.csproj -v q || exit 1
[ -f "$SQL" ] || dotnet build stubs/SqlServer/SqlServer.csproj -v q || exit 1
export MC_LIBRARY_FILE="${MC_LIBRARY_FILE:-$PWD/src/bin/Debug/net48/MCLibrary.xml}"
[ -f "$MC_LIBRARY_FILE" ] || cp stubs/MediaCenter/Library.xml "$MC_LIBRARY_FILE"
LOADS=()
for f in stubs/SqlServer/*.sql; do [ -f "$f" ] && LOADS+=(--load "${SQL_DATABASE:-SqlMyTunes}" "$f"); done
mkdir -p stubs/SqlServer/bin/data
dotnet "$SQL" --port 14330 --data stubs/SqlServer/bin/data --user sa --password "${SQL_PASSWORD:-Secret1}" "${LOADS[@]}" &
SQLPID=$!
python3 -m http.server 8765 --bind 127.0.0.1 --directory stubs/updates >/dev/null 2>&1 &
WEBPID=$!
trap 'kill $SQLPID $WEBPID 2>/dev/null' EXIT
sleep 1
RUN=mono; [ -n "$DISPLAY" ] || RUN="xvfb-run -a -s '-screen 0 1280x900x24' mono"
MONO_IOMAP=all eval $RUN "$EXE" '"$@"'
