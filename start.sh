#!/usr/bin/env bash
# Starts the API on http://127.0.0.1:8080/ with its stand-ins (see README).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Briverix.slnx -nologo -v q
exec mono stubs/iishost/bin/IisHost.exe 002_API 8080
