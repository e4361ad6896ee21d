#!/usr/bin/env bash
# Sourced by tests/run.sh and example/run.sh: starts, when they are not running, PostgreSQL (with
# the 'backend' role), the SQL Server stand-in of stubs/ and Redis, all on 127.0.0.1. Each start
# appends its stop command to the array 'stops'; stop_services stops, last first, what was started.
stops=()
stop_services() { for ((i=${#stops[@]}-1; i>=0; i--)); do eval "${stops[$i]}" >/dev/null 2>&1 || true; done; }
port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
wait_port() { for _ in $(seq 1 100); do port_open "$1" && return 0; sleep 0.2; done; echo "port $1 did not open" >&2; return 1; }

if ! port_open 5432; then
  ver=$(ls /etc/postgresql | sort -V | tail -n 1)
  pg_ctlcluster "$ver" main start
  stops+=("pg_ctlcluster $ver main stop")
  wait_port 5432
fi
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname='backend'\"" | grep -q 1 \
  || su postgres -c "psql -qc \"CREATE ROLE backend LOGIN CREATEDB PASSWORD 'backend'\""

if ! port_open 1433; then
  dotnet build stubs/SqlServerStandIn -o stubs/SqlServerStandIn/bin/run -v q -nologo
  nohup dotnet stubs/SqlServerStandIn/bin/run/SqlServerStandIn.dll > /tmp/sqlserver-standin.log 2>&1 &
  stops+=("kill $!")
  wait_port 1433
fi

if ! port_open 6379; then
  nohup redis-server --bind 127.0.0.1 --port 6379 --save '' --appendonly no > /tmp/redis-backend.log 2>&1 &
  stops+=("kill $!")
  wait_port 6379
fi
