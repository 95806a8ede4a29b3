#!/usr/bin/env bash
# The one test command: builds the solution and runs every test. The MySQL tests need a MariaDB
# server: this installs Debian's mariadb-server where mariadbd is missing, starts a server of its
# own on 127.0.0.1 (port BACKEND_MYSQL_PORT, 33061 by default) with its own data folder, makes a
# database and a user, hands the tests their connection string in BACKEND_MYSQL_CONNECTION, and
# stops that server at the end, whatever the tests gave.
set -u
cd "$(dirname "$0")"
export PATH="$PATH:/usr/sbin:/sbin"

if ! command -v mariadbd >/dev/null; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server || exit 1
fi

sData=$(mktemp -d)
iPort=${BACKEND_MYSQL_PORT:-33061}
iServer=
trap '[ -n "$iServer" ] && kill "$iServer" && wait "$iServer"; rm -rf "$sData"' EXIT

mariadb-install-db --no-defaults --datadir="$sData/data" --user="$(id -un)" --auth-root-authentication-method=normal \
  --skip-test-db >"$sData/install.log" 2>&1 || { cat "$sData/install.log"; exit 1; }
mariadbd --no-defaults --datadir="$sData/data" --socket="$sData/mariadb.sock" --pid-file="$sData/mariadb.pid" \
  --bind-address=127.0.0.1 --skip-name-resolve --port="$iPort" --user="$(id -un)" --log-error="$sData/error.log" &
iServer=$!
for iTry in $(seq 60); do
  mariadb-admin --no-defaults --socket="$sData/mariadb.sock" -uroot ping >/dev/null 2>&1 && break
  sleep 0.5
done
mariadb --no-defaults --socket="$sData/mariadb.sock" -uroot -e "CREATE DATABASE backend;
  CREATE USER 'backend'@'127.0.0.1' IDENTIFIED BY 'backend'; GRANT ALL ON backend.* TO 'backend'@'127.0.0.1';" \
  || { cat "$sData/error.log"; exit 1; }

export BACKEND_MYSQL_CONNECTION="Server=127.0.0.1;Port=$iPort;Database=backend;Uid=backend;Pwd=backend;SslMode=Disabled"
dotnet test BackEnd.sln
