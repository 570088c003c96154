#!/bin/bash
# Stand-in for SQL Server: starts PostgreSQL and the TDS server (stubs/SqlServer) that hands
# each statement on to it. Run as root: bash stubs/SqlServer/start.sh [port]. Idempotent.
set -e
HERE="$(cd "$(dirname "$0")" && pwd)"
ROOT="$(cd "$HERE/../.." && pwd)"
PORT="${1:-1433}"
LOG=/tmp/branevex-sqlserver.log
PIDFILE=/tmp/branevex-sqlserver.pid
PG="${SQLSTUB_PG:-Host=127.0.0.1;Username=postgres;Password=postgres;Database=branevex}"

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; }
if listening; then echo "SQL Server stand-in already listens on $PORT"; exit 0; fi

# PostgreSQL: start the installed cluster, set the password, create the database.
VER="$(ls /etc/postgresql | sort -n | tail -1)"
[ -n "$VER" ] || { echo "postgresql is not installed (apt-get install postgresql)" >&2; exit 1; }
pg_ctlcluster "$VER" main status >/dev/null 2>&1 || pg_ctlcluster "$VER" main start
for i in $(seq 1 30); do su postgres -c "psql -qtAc 'select 1'" >/dev/null 2>&1 && break; sleep 1; done
su postgres -c "psql -qc \"ALTER ROLE postgres PASSWORD 'postgres'\""
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_database WHERE datname='branevex'\"" | grep -q 1 \
  || su postgres -c "createdb branevex"

# The stand-in: build, start in the background, wait for the port.
cd "$HERE"
dotnet build -c Release -o "$HERE/bin/out" >/tmp/branevex-sqlserver-build.log 2>&1 \
  || { cat /tmp/branevex-sqlserver-build.log; exit 1; }
nohup dotnet "$HERE/bin/out/SqlServer.dll" --port "$PORT" --pg "$PG" \
  --schema "$ROOT/src/App_Data/schema.sql" >"$LOG" 2>&1 &
echo $! >"$PIDFILE"
for i in $(seq 1 60); do
  if listening; then echo "SQL Server stand-in listens on $PORT (pid $(cat $PIDFILE), log $LOG)"; exit 0; fi
  kill -0 "$(cat $PIDFILE)" 2>/dev/null || break
  sleep 1
done
echo "SQL Server stand-in did not start:" >&2; cat "$LOG" >&2; exit 1
