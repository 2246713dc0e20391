#!/bin/bash
# Builds the program and its tests, starts the SQL Server stand-in on 127.0.0.1:14331 with a fresh
# database and the example procedures, runs the tests under Xvfb and prints 'N passed, N failed'.
cd "$(dirname "$0")/.."
dotnet build tests/SqlMyTunesMC.Tests.csproj -v q -nologo || exit 1
dotnet build stubs/SqlServer/SqlServer.csproj -v q -nologo || exit 1
DATA=$(mktemp -d)
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServerStandIn.dll --port 14331 --data "$DATA" --user sa --password Secret1 \
  --load SqlMyTunes stubs/SqlServer/example.sql > "$DATA/server.log" 2>&1 &
SQLPID=$!
trap 'kill $SQLPID 2>/dev/null; rm -rf "$DATA"' EXIT
for i in $(seq 50); do grep -q listening "$DATA/server.log" && break; sleep 0.2; done
OUT=tests/bin/Debug/net48
rm -f $OUT/SqlMyTunesMC.xml $OUT/SqlMyTunesMCLog.xml
export SQL_SERVER=127.0.0.1,14331 MONO_IOMAP=all
xvfb-run -a -s '-screen 0 1280x900x24' mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net452/xunit.console.exe \
  $OUT/SqlMyTunes*.Tests.dll -parallel none -noshadow -xml "$DATA/result.xml"
python3 - "$DATA/result.xml" <<'PY'
import sys, xml.etree.ElementTree as E
try:
    a = E.parse(sys.argv[1]).getroot().find('assembly')
    print(f"{a.get('passed')} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed")
except Exception:
    print("0 passed, 1 failed")
PY
