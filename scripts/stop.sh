#!/usr/bin/env bash
# Stops nginx, fastcgi-mono-server4 and MariaDB by the process ids that start.sh recorded.
run=$(cd "$(dirname "$0")/.." && pwd)/.run
for name in nginx fastcgi mariadb; do
  if [ -f "$run/$name.pid" ]; then
    kill "$(cat "$run/$name.pid")" 2>/dev/null
    rm -f "$run/$name.pid"
  fi
done
