#!/usr/bin/env bash
# Installs what is missing, builds the page, and starts MariaDB, fastcgi-mono-server4 and nginx
# in the background on 127.0.0.1, with their data, logs and process ids in .run/.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
run=$top/.run
db_port=3307
fcgi_port=9001
web_port=8080

need=""
command -v mcs >/dev/null || need="$need mono-devel"
command -v fastcgi-mono-server4 >/dev/null || need="$need mono-fastcgi-server4"
command -v nginx >/dev/null || need="$need nginx-light"
command -v mariadbd >/dev/null || need="$need mariadb-server"
command -v curl >/dev/null || need="$need curl"
if [ -n "$need" ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q $need
fi

dotnet build "$top/src/addProductRetailData.csproj" -nologo -v q
mkdir -p "$run/nginx"

if [ ! -d "$run/db/mysql" ]; then
  mariadb-install-db --datadir="$run/db" --user=root --auth-root-authentication-method=normal \
    --lower-case-table-names=1 > "$run/db-install.log"
fi
mariadbd --datadir="$run/db" --user=root --port=$db_port --bind-address=127.0.0.1 --socket="$run/db.sock" \
  --lower-case-table-names=1 --character-set-server=utf8mb4 > "$run/mariadb.log" 2>&1 &
echo $! > "$run/mariadb.pid"
for _ in $(seq 60); do
  mariadb-admin --socket="$run/db.sock" -u root ping >/dev/null 2>&1 && break
  sleep 1
done
if ! mariadb --socket="$run/db.sock" -u root -e "USE pos" 2>/dev/null; then
  mariadb --socket="$run/db.sock" -u root <<SQL
CREATE DATABASE pos CHARACTER SET utf8mb4;
CREATE USER 'pos'@'127.0.0.1' IDENTIFIED BY 'pos';
GRANT ALL ON pos.* TO 'pos'@'127.0.0.1';
SQL
  mariadb --socket="$run/db.sock" -u root pos < "$top/db/schema.sql"
fi

fastcgi-mono-server4 /applications=/:"$top/src" /socket=tcp:127.0.0.1:$fcgi_port > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"

cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx/nginx.pid;
error_log $run/nginx/error.log;
events {}
http {
  access_log $run/nginx/access.log;
  client_body_temp_path $run/nginx/body;
  fastcgi_temp_path $run/nginx/fastcgi;
  proxy_temp_path $run/nginx/proxy;
  uwsgi_temp_path $run/nginx/uwsgi;
  scgi_temp_path $run/nginx/scgi;
  server {
    listen 127.0.0.1:$web_port;
    root $top/src;
    location / {
      fastcgi_pass 127.0.0.1:$fcgi_port;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
nginx -c "$run/nginx.conf" > "$run/nginx.log" 2>&1 &
echo $! > "$run/nginx.pid"

url="http://127.0.0.1:$web_port/addProductRetailData.aspx?add=1&shopId=1"
for _ in $(seq 120); do
  curl -sf -o /dev/null "$url" && break
  sleep 1
done
curl -sf -o /dev/null "$url"
echo "$url"
