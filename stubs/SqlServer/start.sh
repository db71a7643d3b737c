#!/usr/bin/env bash
# Stand-in for Microsoft SQL Server: installs PostgreSQL from Debian's packages if it is missing,
# starts its cluster, makes the role and a fresh database on localhost (the ones that the
# SolreraDataAccess sections of tests/ and examples/ name), loads setup.sql, then loads
# database/schema.sql through the stand-in. Run it as root.
set -euo pipefail
cd "$(dirname "$0")/../.."

DATABASE=privebex_tm
ROLE=privebex
PASSWORD=privebex

if ! command -v pg_ctlcluster >/dev/null; then
    apt-get update -q && DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql
fi
VERSION=$(ls /usr/lib/postgresql | sort -n | tail -1)
pg_lsclusters -h | grep -q "^$VERSION main" || pg_createcluster "$VERSION" main
# A machine stopped with the server up leaves its pid and socket lock files behind, and another
# process may hold that pid now; so the server counts as up only when it accepts connections.
if ! pg_isready -q; then
    rm -f "/var/lib/postgresql/$VERSION/main/postmaster.pid" /var/run/postgresql/.s.PGSQL.*.lock
    pg_ctlcluster "$VERSION" main start
fi

runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<SQL
DROP DATABASE IF EXISTS $DATABASE WITH (FORCE);
DO \$\$ BEGIN
    IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = '$ROLE') THEN
        CREATE ROLE $ROLE LOGIN PASSWORD '$PASSWORD';
    END IF;
END \$\$;
CREATE DATABASE $DATABASE OWNER $ROLE;
SQL

PGPASSWORD=$PASSWORD psql -q -v ON_ERROR_STOP=1 -h localhost -U $ROLE -d $DATABASE -f stubs/SqlServer/setup.sql
dotnet run --project stubs/SqlServer -- \
    "Data Source=localhost;Initial Catalog=$DATABASE;User ID=$ROLE;Password=$PASSWORD" database/schema.sql
