#!/usr/bin/env bash
# Builds the application if needed, creates the SQLite databases from database/*.sql when they
# are missing, and serves the site on http://127.0.0.1:$PORT (default 8080) with Mono's FastCGI
# server behind nginx. Everything it writes stays under run/ and src/App_Data/.
#   bash run.sh          start and stay in the foreground (Ctrl-C stops)
#   bash run.sh start    start in the background
#   bash run.sh stop     stop what "start" started
# RESET_DATA=1 recreates the databases from database/*.sql first (the tests do this).
set -euo pipefail
root="$(cd "$(dirname "$0")" && pwd)"
site="$root/src"
PORT="${PORT:-8080}"
state="$root/run/$PORT"
FCGI_PORT="${FCGI_PORT:-$((PORT + 1000))}"
mkdir -p "$state/tmp" "$site/App_Data" "$site/Content/files"

stop() {
  for name in nginx fastcgi smtp graph; do
    if [ -f "$state/$name.pid" ]; then
      pid="$(cat "$state/$name.pid")"
      kill "$pid" 2>/dev/null || true
      for _ in $(seq 50); do kill -0 "$pid" 2>/dev/null || break; sleep 0.2; done
      kill -9 "$pid" 2>/dev/null || true
      rm -f "$state/$name.pid"
    fi
  done
}

if [ "${1:-}" = "stop" ]; then stop; exit 0; fi

if [ ! -f "$site/bin/Ecommerce.dll" ] || [ -n "$(find "$site" "$root/stubs" -newer "$site/bin/Ecommerce.dll" \( -name '*.cs' -o -name '*.csproj' -o -name '*.resx' -o -name '*.htm' -o -name '*.csdl' -o -name '*.ssdl' -o -name '*.msl' \) -not -path '*/obj/*' -print -quit)" ]; then
  dotnet build "$site/Ecommerce.csproj" -nologo -v q -clp:ErrorsOnly
fi

if [ -n "${RESET_DATA:-}" ]; then rm -f "$site"/App_Data/*.sqlite; fi
for db in StoreA StoreB ShopC; do
  if [ ! -f "$site/App_Data/$db.sqlite" ] && [ -f "$root/database/$db.sql" ]; then
    cat $(ls "$root/database/$db.schema.sql" 2>/dev/null) "$root/database/$db.sql" | sqlite3 "$site/App_Data/$db.sqlite"
  fi
done

stop
cat > "$state/nginx.conf" <<CONF
daemon off;
pid $state/nginx.nginxpid;
error_log $state/nginx-error.log;
events { worker_connections 64; }
http {
  access_log $state/nginx-access.log;
  client_body_temp_path $state/tmp/body;
  fastcgi_temp_path $state/tmp/fastcgi;
  proxy_temp_path $state/tmp/proxy;
  uwsgi_temp_path $state/tmp/uwsgi;
  scgi_temp_path $state/tmp/scgi;
  client_max_body_size 20m;
  fastcgi_buffer_size 64k;
  fastcgi_buffers 8 64k;
  server {
    listen 127.0.0.1:$PORT;
    root $site;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
    }
  }
}
CONF

(cd "$site" && LD_LIBRARY_PATH="$site/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" exec fastcgi-mono-server4 /socket=tcp:127.0.0.1:$FCGI_PORT /applications=/:"$site" /logfile="$state/fastcgi.log" /loglevels=Standard) > "$state/fastcgi.out" 2>&1 &
echo $! > "$state/fastcgi.pid"
# Stand-ins (stubs/): the shop's mail server and the Facebook Graph endpoint, on the ports that
# src/Web.config names. Mail lands in run/mail/.
python3 "$root/stubs/Smtp/receptor.py" 127.0.0.1 "${SMTP_PORT:-2525}" "$root/run/mail" > "$state/smtp.out" 2>&1 &
echo $! > "$state/smtp.pid"
python3 "$root/stubs/FacebookGraph/graph.py" 127.0.0.1 "${GRAPH_PORT:-2580}" > "$state/graph.out" 2>&1 &
echo $! > "$state/graph.pid"
nginx -c "$state/nginx.conf" -p "$state" > "$state/nginx.out" 2>&1 &
echo $! > "$state/nginx.pid"
echo "Serving http://127.0.0.1:$PORT/"

if [ "${1:-}" != "start" ]; then
  trap 'stop; exit 0' INT TERM
  wait
fi
