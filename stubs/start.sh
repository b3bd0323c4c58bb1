#!/usr/bin/env bash
# Starts the kitchen display: publishes the Blazor app, runs it behind the order server stand-in
# (stubs/KdsServer, the front door) and stops both on exit.
# Settings: KDS_URL (front door, default http://127.0.0.1:5000), APP_URL (app, default http://127.0.0.1:5001).
set -euo pipefail
cd "$(dirname "$0")/.."
KDS_URL=${KDS_URL:-http://127.0.0.1:5000}
APP_URL=${APP_URL:-http://127.0.0.1:5001}

dotnet publish 001_ElneRaBlazor/src/ElneRa.Blazor.csproj -c Release -o .out/app
dotnet publish stubs/KdsServer/KdsServer.csproj -c Release -o .out/kds

ASPNETCORE_URLS=$APP_URL dotnet .out/app/ElneRa.Blazor.dll &
app=$!
trap 'kill $app 2>/dev/null || true' EXIT INT TERM
echo "Open $KDS_URL/"
dotnet .out/kds/KdsServer.dll --Urls "$KDS_URL" --AppAddress "$APP_URL"
