#!/usr/bin/env bash
# The README's start command for the example site: builds the library into the site's bin folder,
# starts what the site needs when it is not running (scripts/services.sh), then
# fastcgi-mono-server4 and nginx on 127.0.0.1:8080. 'bash example/run.sh stop' stops the two.
set -euo pipefail
cd "$(dirname "$0")/.."
site="$PWD/example"
run=/tmp/backend-example
mkdir -p "$run"
stop_site() {
  [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
  [ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
  rm -f "$run/nginx.pid" "$run/fastcgi.pid"
}
if [ "${1:-}" = stop ]; then stop_site; exit 0; fi
stop_site

dotnet build src/BackEnd.csproj -o "$site/bin" -v q -nologo
cp sql/schema.sql "$site/App_Data/schema.sql"
mkdir -p "$site/logs" "$site/WebCharts"
source scripts/services.sh

MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:9000 > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
  access_log $run/access.log;
  server {
    listen 127.0.0.1:8080;
    root $site;
    location / {
      fastcgi_pass 127.0.0.1:9000;
      include /etc/nginx/fastcgi_params;
      fastcgi_index Default.aspx;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
wait_port 9000
nginx -c "$run/nginx.conf"
wait_port 8080
echo "Example site: http://127.0.0.1:8080/ (user demo, password demo)"
