#!/usr/bin/env bash
# Builds the site, loads the database and starts the page on http://127.0.0.1:8080/ (nginx -> fastcgi-mono-server4).
set -euo pipefail
cd "$(dirname "$0")"
SITE="$PWD/src/TENANT_WEBADMIN/AeroSkriptTest_In/BACKOFFICE_BROKER/BINARY_WEB"

dotnet build BrokerageDetails.slnx

pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'webadmin'\"" | grep -q 1 ||
    su postgres -c "psql -c \"CREATE ROLE webadmin LOGIN PASSWORD 'webadmin'\""
su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'webadmin'\"" | grep -q 1 ||
    su postgres -c "createdb -O webadmin webadmin"
PGPASSWORD=webadmin PGOPTIONS="-c client_min_messages=warning" psql -h 127.0.0.1 -U webadmin -d webadmin -v ON_ERROR_STOP=1 -q -f src/Database/WebAdmin.sql

mkdir -p run/tmp
for pidfile in run/nginx.pid run/mono.pid; do
    pid=$(cat "$pidfile" 2>/dev/null) || continue
    kill "$pid" 2>/dev/null && while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done
    rm -f "$pidfile"
done
nohup fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:9000 > run/mono.log 2>&1 &
echo $! > run/mono.pid
nginx -p "$PWD/" -c conf/nginx.conf

for _ in $(seq 120); do
    if curl -sf -o /dev/null http://127.0.0.1:8080/BrokerageDetails.aspx; then
        echo "Site started: http://127.0.0.1:8080/BrokerageDetails.aspx"; exit 0
    fi
    sleep 1
done
echo "The page did not answer: see run/mono.log" >&2; exit 1
