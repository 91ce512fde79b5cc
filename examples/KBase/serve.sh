#!/bin/bash
# Serves the example KBase site on 127.0.0.1:PORT (default 8080): fastcgi-mono-server4 behind
# nginx, both in the foreground and both ended when this script is stopped.
set -e
port="${1:-8080}"
fcgi_port=$((port + 1))
cd "$(dirname "$0")"
site="$PWD/Site"
for p in nginx-light mono-fastcgi-server4; do
    dpkg -s "$p" >/dev/null 2>&1 || { apt-get update -q; DEBIAN_FRONTEND=noninteractive apt-get install -y -q nginx-light mono-fastcgi-server4; break; }
done
[ -f "$site/bin/BRARETIA.KBase.dll" ] || dotnet build Site/Site.csproj
run="$(mktemp -d)"
cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run;
    fastcgi_temp_path $run;
    include /etc/nginx/mime.types;
    server {
        listen 127.0.0.1:$port;
        root $site;
        index Default.aspx;
        location / {
            fastcgi_index Default.aspx;
            fastcgi_pass 127.0.0.1:$fcgi_port;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME $site\$fastcgi_script_name;
        }
    }
}
CONF
fastcgi-mono-server4 /applications=/:"$site"/ /socket=tcp:127.0.0.1:$fcgi_port &
fcgi=$!
trap 'kill $fcgi 2>/dev/null; rm -rf "$run"' EXIT
echo "KBase site: http://127.0.0.1:$port/"
nginx -c "$run/nginx.conf"
