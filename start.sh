#!/usr/bin/env bash
# Starts CarePlanApp under Mono after preparing its data folder (Config.DataPath) the way the
# installer does: only what is missing is created (db.dat from the schema, CarePlanApp.config).
set -e
here=$(cd "$(dirname "$0")" && pwd)
out="$here/003_CarePlanApp/bin/Debug/net48"
data=/usr/share/CarePlanApp
mkdir -p "$data/log"
[ -f "$data/db.dat" ] || sqlite3 "$data/db.dat" < "$out/setup/schema.sql"
[ -f "$data/CarePlanApp.config" ] || cp "$out/setup/CarePlanApp.config" "$data/CarePlanApp.config"
export MONO_IOMAP=all
exec mono --debug "$out/CarePlanApp.exe" "$@"
