#!/bin/bash
# Installs what is missing, starts PostgreSQL, builds everything and runs all the tests.
set -e -o pipefail
cd "$(dirname "$0")"
need=""
for p in mono-devel libmono-system-web4.0-cil postgresql nginx-light mono-fastcgi-server4; do
    dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q $need
fi
service postgresql start
sql=BRARETIA.MapDotNetServer.Core.Services/Core/Services/DBMapCache/MapCache.PostgreSQL.sql
su postgres -c "psql -q -tc \"SELECT 1 FROM pg_roles WHERE rolname = 'mapcache'\"" | grep -q 1 ||
    su postgres -c "psql -q -c \"CREATE ROLE mapcache LOGIN PASSWORD 'mapcache'\""
su postgres -c "psql -q -tc \"SELECT 1 FROM pg_database WHERE datname = 'mapcache'\"" | grep -q 1 ||
    su postgres -c "createdb -O mapcache mapcache"
for table in mapcache mapcache_tiles; do
    sed "s/\"mapcache\"/\"$table\"/" "$sql" | PGPASSWORD=mapcache psql -q -h localhost -U mapcache mapcache
done
dotnet build BRARETIA.sln
dotnet test tests/BRARETIA.Tests/BRARETIA.Tests.csproj --no-build | tee /tmp/braretia-test.log
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\).*/\2 passed, \1 failed/p' /tmp/braretia-test.log
