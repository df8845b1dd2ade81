#!/usr/bin/env bash
# Stand-in for the ERP's SQL Server (see README.md, "Stand-ins"): starts a MariaDB on 127.0.0.1:3307
# with its own data folder (first argument, default /tmp/fennotor-db). On the first start it creates
# the folder, the user sync (password sync) and the stand-in databases of databases.sh.
# Stop it with: mariadb-admin --socket=<data folder>/mariadb.sock shutdown
set -e
here=$(cd "$(dirname "$0")" && pwd)
data=${1:-/tmp/fennotor-db}
sock=$data/mariadb.sock
mariadb-admin --socket="$sock" ping >/dev/null 2>&1 && exit 0
new=
if [ ! -d "$data/mysql" ]; then
  mkdir -p "$data"
  mariadb-install-db --user=root --datadir="$data" >"$data/install.log" 2>&1
  new=1
fi
mariadbd --defaults-file="$here/mariadb.cnf" --user=root --datadir="$data" --socket="$sock" \
  --pid-file="$data/mariadb.pid" >"$data/mariadb.log" 2>&1 &
for i in $(seq 60); do mariadb-admin --socket="$sock" ping >/dev/null 2>&1 && break; sleep 0.5; done
[ -z "$new" ] || bash "$here/databases.sh" | mariadb --socket="$sock"
echo "stand-in database on 127.0.0.1:3307 (data in $data)"
