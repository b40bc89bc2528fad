#!/usr/bin/env bash
# Starts a local MariaDB for the programs and tests: 127.0.0.1:3306 (MARIADB_ADDR to change the
# address), --skip-grant-tables so any password is taken, datamysql mapped to it in /etc/hosts,
# then loads the schema files. Re-running it is harmless.
set -euo pipefail
cd "$(dirname "$0")/.."
ADDR=${MARIADB_ADDR:-127.0.0.1}
DATA=${MARIADB_DATA:-/var/tmp/mariadb-$ADDR}
SOCK=$DATA/mysqld.sock
if ! command -v mariadbd >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server mariadb-client >/dev/null
fi
grep -qE "^[0-9.]+[[:space:]]+datamysql\b" /etc/hosts || printf "\n%s datamysql\n" "$ADDR" >> /etc/hosts
if ! mariadb-admin --protocol=tcp -h "$ADDR" -u root ping >/dev/null 2>&1; then
  if [ ! -d "$DATA/mysql" ]; then
    mkdir -p "$DATA"
    mariadb-install-db --user=root --datadir="$DATA" --auth-root-authentication-method=normal >/dev/null
  fi
  nohup mariadbd --user=root --datadir="$DATA" --socket="$SOCK" --pid-file="$DATA/mysqld.pid" \
    --bind-address="$ADDR" --port=3306 --skip-grant-tables --skip-name-resolve \
    --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
    --sql-mode=NO_ENGINE_SUBSTITUTION --max-connections=2000 --log-error="$DATA/error.log" >/dev/null 2>&1 &
  for i in $(seq 1 60); do
    mariadb-admin --protocol=tcp -h "$ADDR" -u root ping >/dev/null 2>&1 && break
    sleep 1
  done
fi
# MySql.Data (002, 003, 005) fails on MariaDB's collations without an id; this lists them with one.
mariadb --protocol=tcp -h "$ADDR" -u root -e "SET GLOBAL old_mode='NO_NULL_COLLATION_IDS'"
for f in 003_InverterEdgeV32netcore/111.sql 005_CMS/motoredge_v1.sql 002_CalcuDisplay/capacitor.sql; do
  [ -f "$f" ] && mariadb --protocol=tcp -h "$ADDR" -u root --default-character-set=utf8mb4 < "$f"
done
echo "MariaDB ready on $ADDR:3306 (datamysql)"
