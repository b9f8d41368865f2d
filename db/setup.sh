#!/usr/bin/env bash
# Installs PostgreSQL when it is missing, starts it on this machine, creates the database and a superuser role
# for the OS user (peer sign-in over the local socket), then loads the schema and the GETDATE() shim.
# Safe to run twice.
set -euo pipefail
cd "$(dirname "$0")/.."
DB=welririx
ROLE=$(id -un)

if ! ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
if ! pg_lsclusters -h | grep -q .; then
    pg_createcluster "$(ls /usr/lib/postgresql | sort -V | tail -1)" main
fi
read -r VERSION CLUSTER _ <<<"$(pg_lsclusters -h | head -1)"
pg_ctlcluster "$VERSION" "$CLUSTER" start >/dev/null 2>&1 || true
for _ in $(seq 30); do pg_isready -q && break; sleep 1; done

as_postgres() { su postgres -c "$*"; }
as_postgres "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = '$ROLE'\"" | grep -q 1 \
    || as_postgres "createuser --superuser '$ROLE'"
as_postgres "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = '$DB'\"" | grep -q 1 \
    || as_postgres "createdb --owner='$ROLE' $DB"
PGOPTIONS=--client-min-messages=warning psql -q -v ON_ERROR_STOP=1 -d "$DB" -f db/schema.sql -f stubs/getdate.sql
