#!/bin/bash
# Starts PostgreSQL (Debian's package, installed where missing), applies the schema, builds and runs the tests.
set -e
cd "$(dirname "$0")/.."
compgen -G '/usr/lib/postgresql/*/bin/postgres' >/dev/null || { apt-get update && apt-get install -y postgresql; }
read -r version cluster port _ < <(pg_lsclusters -h | head -1)
# A server that is not answering may have left its lock files behind, under a process id that is now another process.
pg_isready -q -p "$port" || { rm -f "/var/run/postgresql/.s.PGSQL.$port.lock"; pg_ctlcluster "$version" "$cluster" start; }
runuser -u postgres -- psql -qc "ALTER USER postgres PASSWORD 'rientro'"
runuser -u postgres -- psql -tAc "SELECT 1 FROM pg_database WHERE datname = 'rientro'" | grep -q 1 || runuser -u postgres -- createdb rientro
PGPASSWORD=rientro psql -h 127.0.0.1 -U postgres -d rientro -qf src/Rientro/schema.sql
dotnet test tests/Rientro.Tests
