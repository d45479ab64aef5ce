#!/usr/bin/env bash
# Sustituto (stand-in) de SQL Server: PostgreSQL con db/schema.sql y los datos de muestra,
# alcanzado por unixODBC y psqlODBC a través de la biblioteca de stubs/odbc, que Mono carga en
# lugar de libodbc.so.2. Pone Conexion.DSN junto al programa y junto a las pruebas.
# Uso (como root): bash stubs/setup.sh; luego export MONO_CONFIG=<repo>/stubs/odbc/mono-config
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
root=$(dirname "$here")
cd /

pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
pg() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q "$@"; }
pg -tAc "SELECT 1 FROM pg_roles WHERE rolname = 'asigna'" | grep -q 1 \
  || pg -c "CREATE ROLE asigna LOGIN PASSWORD 'asigna'"
pg -c "DROP DATABASE IF EXISTS asignaubicacion" -c "CREATE DATABASE asignaubicacion OWNER asigna"
PGPASSWORD=asigna psql -h 127.0.0.1 -U asigna -d asignaubicacion -v ON_ERROR_STOP=1 -q \
  -f "$root/db/schema.sql" -f "$here/sample-data.sql"

gcc -shared -fPIC -o "$here/odbc/libodbcshim.so" "$here/odbc/odbcshim.c" \
  -ldl -Wl,--no-as-needed -l:libodbc.so.2
sed "s#</configuration>#<dllmap dll=\"libodbc.so.2\" target=\"$here/odbc/libodbcshim.so\"/>\n</configuration>#" \
  /etc/mono/config > "$here/odbc/mono-config"

for dir in src/bin/Debug/net48 tests/AsignaUbicacion.Tests/bin/Debug/net48; do
  mkdir -p "$root/$dir"
  cp "$here/Conexion.DSN" "$root/$dir/"
done
