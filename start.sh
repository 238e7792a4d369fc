#!/usr/bin/env bash
# Starts the API on http://127.0.0.1:8080/ with its stand-ins (see README): the SQL Server stand-in
# (127.0.0.1:14330, schema 001_Seguranca/db, data in .run/briverix.db) and Python's smtpd (127.0.0.1:2525,
# messages in .run/correio.log). Ctrl-C stops all three.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Briverix.slnx -nologo -v q
mkdir -p .run
trap 'kill $(jobs -p) 2>/dev/null' EXIT
python3 -u -m smtpd -n -c DebuggingServer 127.0.0.1:2525 > .run/correio.log 2>&1 &
dotnet stubs/sqlserver/bin/SqlServerStandIn.dll --port 14330 --db .run/briverix.db --schema 001_Seguranca/db > .run/sqlserver.log 2>&1 &
until grep -q listening .run/sqlserver.log; do sleep 0.5; done
mono stubs/iishost/bin/IisHost.exe 002_API 8080
