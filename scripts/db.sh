#!/bin/sh
# Starts a local PostgreSQL 15 server (as the postgres user) on port 5432 and creates the
# powercoach database. Data lives in /var/lib/postgresql/powercoach-data.
set -e
BIN=/usr/lib/postgresql/15/bin
DATA=/var/lib/postgresql/powercoach-data
if [ ! -f "$DATA/PG_VERSION" ]; then
  install -d -o postgres -g postgres "$DATA"
  su postgres -c "$BIN/initdb -D $DATA -A trust -U postgres" >/dev/null
fi
if ! su postgres -c "$BIN/pg_ctl -D $DATA status" >/dev/null 2>&1; then
  su postgres -c "$BIN/pg_ctl -D $DATA -l $DATA/server.log -o '-p 5432 -k /tmp' -w start"
fi
for db in powercoach powercoach_test; do
  su postgres -c "$BIN/psql -h /tmp -p 5432 -tAc \"SELECT 1 FROM pg_database WHERE datname='$db'\"" | grep -q 1 \
    || su postgres -c "$BIN/createdb -h /tmp -p 5432 $db"
done
