#!/usr/bin/env bash
# Installs what is missing, builds, starts MariaDB, the SQL Server stand-in and aiosmtpd on 127.0.0.1 with
# the ODBC text-driver stand-in registered, runs every test, then stops them all.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"

packages="mono-devel libgdiplus libmono-i18n-cjk4.0-cil fonts-dejavu-core python3-aiosmtpd mariadb-server unixodbc unixodbc-dev gcc"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

run=$(mktemp -d)
pids=()
stop() {
  for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null || true; done
  wait 2>/dev/null || true
  rm -rf "$run"
}
trap stop EXIT

wait_port() {
  for _ in $(seq 1 120); do
    (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
    sleep 0.5
  done
  echo "nothing answers on 127.0.0.1:$1" >&2
  return 1
}

for port in 25 1433; do
  if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then echo "127.0.0.1:$port is taken already" >&2; exit 1; fi
done

export MONO_IOMAP=all
dotnet build CoreClassLibrary.slnx -c Release

# The ODBC text-driver stand-in, registered under the Windows driver's name.
gcc -shared -fPIC -O2 -Wall -Wno-format-truncation -o "$run/textdriver.so" stubs/odbc/textdriver.c
printf '[Microsoft Text Driver (*.txt; *.csv)]\nDriver = %s\n' "$run/textdriver.so" > "$run/odbcinst.ini"
export ODBCSYSINI="$run"

# MariaDB with a data folder of its own, and the SQL Server stand-in in front of it.
mariadb-install-db --user=root --datadir="$run/mariadb" --auth-root-authentication-method=normal > "$run/mariadb-install.log"
mariadbd --user=root --datadir="$run/mariadb" --socket="$run/mariadb.sock" --port=13306 --bind-address=127.0.0.1 \
  --pid-file="$run/mariadb.pid" > "$run/mariadb.log" 2>&1 &
pids+=($!)
wait_port 13306
mariadb --socket="$run/mariadb.sock" -uroot -e "create database coretest; create database coretest_reports"
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServerStandIn.dll "Server=127.0.0.1;Port=13306;User ID=root" 1433 > "$run/sqlserver.log" 2>&1 &
pids+=($!)
wait_port 1433

# aiosmtpd keeps each message it receives in a maildir.
mkdir -p "$run/maildir/tmp" "$run/maildir/new" "$run/maildir/cur"
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox "$run/maildir" > "$run/smtp.log" 2>&1 &
pids+=($!)
wait_port 25
export MAILDIR="$run/maildir"

set +e
dotnet test tests/CoreClassLibrary.Tests.csproj -c Release --no-build 2>&1 | tee "$run/test.log"
status=${PIPESTATUS[0]}
set -e
summary=$(grep -E "(Passed|Failed)! +- Failed: +[0-9]+, Passed: +[0-9]+" "$run/test.log" | tail -1)
if [ -n "$summary" ]; then
  failed=$(sed -E 's/.*Failed: +([0-9]+),.*/\1/' <<<"$summary")
  passed=$(sed -E 's/.*Passed: +([0-9]+),.*/\1/' <<<"$summary")
  echo "$passed passed, $failed failed"
fi
exit "$status"
