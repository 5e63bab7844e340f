#!/usr/bin/env bash
# Starts what the tests and the example need on this machine: PostgreSQL 15 (run as the postgres
# user, in a data folder of this script's own) and Redis (Debian's redis-server, installed when
# missing), both on 127.0.0.1. Running it again while they are up does nothing.
set -euo pipefail

PG_BIN=/usr/lib/postgresql/15/bin
PG_PORT=${PRODUCTS_PG_PORT:-5432}
PG_DATA=${PRODUCTS_PG_DATA:-/var/tmp/platform-products/pgdata}
REDIS_PORT=${PRODUCTS_REDIS_PORT:-6379}

if ! "$PG_BIN/pg_isready" -q -h 127.0.0.1 -p "$PG_PORT"; then
    mkdir -p "$(dirname "$PG_DATA")"
    chown postgres "$(dirname "$PG_DATA")"
    if [ ! -s "$PG_DATA/PG_VERSION" ]; then
        runuser -u postgres -- "$PG_BIN/initdb" -D "$PG_DATA" -U postgres --auth=trust \
            --encoding=UTF8 --locale=C.UTF-8 >/dev/null
    fi
    runuser -u postgres -- "$PG_BIN/pg_ctl" -D "$PG_DATA" -l "$PG_DATA/server.log" -w \
        -o "-c listen_addresses=127.0.0.1 -p $PG_PORT -c unix_socket_directories=/tmp -c fsync=off -c timezone=UTC" start >/dev/null
fi

if ! command -v redis-server >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq redis-server >/dev/null
fi
if ! redis-cli -h 127.0.0.1 -p "$REDIS_PORT" ping >/dev/null 2>&1; then
    redis-server --bind 127.0.0.1 --port "$REDIS_PORT" --save '' --appendonly no --daemonize yes >/dev/null
    for _ in $(seq 50); do redis-cli -h 127.0.0.1 -p "$REDIS_PORT" ping >/dev/null 2>&1 && break; sleep 0.1; done
fi
