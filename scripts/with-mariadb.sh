#!/usr/bin/env bash
# Runs the given command against a private MariaDB (SQL Server's replacement here): a temporary data folder,
# 127.0.0.1:3306, user ident/ident with all rights. The server is stopped and its folder removed afterwards.
set -euo pipefail
dir=$(mktemp -d)
stop() {
  if [ -f "$dir/pid" ]; then kill "$(cat "$dir/pid")" 2>/dev/null || true; sleep 1; fi
  rm -rf "$dir"
}
trap stop EXIT
mariadb-install-db --no-defaults --user=root --datadir="$dir/data" --auth-root-authentication-method=normal >/dev/null
mariadbd --no-defaults --user=root --datadir="$dir/data" --socket="$dir/sock" --pid-file="$dir/pid" \
  --port=3306 --bind-address=127.0.0.1 --log-error="$dir/error.log" &
for _ in $(seq 1 60); do
  mariadb --no-defaults -S "$dir/sock" -uroot -e 'SELECT 1' >/dev/null 2>&1 && break
  sleep 0.5
done
mariadb --no-defaults -S "$dir/sock" -uroot -N -e "SELECT CONCAT('DROP USER ''''@''', Host, ''';') FROM mysql.user WHERE User = ''" \
  | mariadb --no-defaults -S "$dir/sock" -uroot
mariadb --no-defaults -S "$dir/sock" -uroot -e "CREATE USER 'ident'@'%' IDENTIFIED BY 'ident'; GRANT ALL ON *.* TO 'ident'@'%' WITH GRANT OPTION;"
"$@"
