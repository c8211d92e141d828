#!/bin/sh
# Starts the host site: the content web application of the stand-in SharePoint farm, served by
# Mono's ASP.NET (fastcgi-mono-server4) behind nginx on 127.0.0.1.
#   host/start.sh          build, write the registry values SharePoint's setup writes, start, print the URL
#   host/start.sh stop     stop both servers
# Environment: SHAREPOINT_FARM_DATA (default: a fresh copy of host/farm.xml in host/.run; its first
# content web application's URL is the address served), MONO_REGISTRY_PATH (default
# host/.run/registry), NO_BUILD=1 to skip the build. The stsadm stand-in works on the same farm:
#   SHAREPOINT_FARM_DATA=host/.run/farm.xml mono host/bin/stsadm.exe -o deactivatefeature -name CysaVik -url http://127.0.0.1:8090/
# HOST_RUN: the folder for the servers' state, logs and pid files (default host/.run).
# HOST_FEATURES: the features start activates (default "1OrgChart 1OrgChartFarmInstaller CysaVik").
set -e
HOST_DIR=$(cd "$(dirname "$0")" && pwd)
RUN="${HOST_RUN:-$HOST_DIR/.run}"
mkdir -p "$RUN" "$HOST_DIR/.run"
stop() {
  if [ -f "$RUN/nginx.pid" ]; then
    kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
    rm -f "$RUN/nginx.pid"
  fi
  if [ -f "$RUN/fastcgi.pid" ]; then
    kill "$(cat "$RUN/fastcgi.pid")" 2>/dev/null || true
    rm -f "$RUN/fastcgi.pid"
  fi
}

if [ "$1" = "stop" ]; then
  stop
  echo "stopped"
  exit 0
fi
if [ -z "$SHAREPOINT_FARM_DATA" ]; then
  cp "$HOST_DIR/farm.xml" "$HOST_DIR/.run/farm.xml"
  export SHAREPOINT_FARM_DATA="$HOST_DIR/.run/farm.xml"
fi
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$RUN/registry}"
export SHAREPOINT_ASSEMBLY_PATH="${SHAREPOINT_ASSEMBLY_PATH:-$HOST_DIR/bin}"

attr() { # attr <element text> <name>: an attribute's value
  printf '%s' "$1" | sed -n "s/.*[[:space:]]$2=\"\([^\"]*\)\".*/\1/p"
}
FARM_DIR=$(cd "$(dirname "$SHAREPOINT_FARM_DATA")" && pwd)
folder() { # folder <path from the data file>: the absolute folder (paths are relative to the data file)
  case "$1" in /*) printf '%s' "$1" ;; *) printf '%s/%s' "$FARM_DIR" "$1" ;; esac
}
APP=$(grep -o '<WebApplication [^>]*>' "$SHAREPOINT_FARM_DATA" | grep -v 'CentralAdministration="true"' | head -n 1)
CA=$(grep -o '<WebApplication [^>]*>' "$SHAREPOINT_FARM_DATA" | grep 'CentralAdministration="true"' | head -n 1 || true)
URL=$(attr "$APP" Url)
PORT=$(printf '%s' "$URL" | sed -n 's#^http://127\.0\.0\.1:\([0-9]*\).*#\1#p')
[ -n "$PORT" ] || { echo "The content web application's Url must be http://127.0.0.1:<port>/ (is: $URL)" >&2; exit 1; }
FCGI_PORT=$((PORT + 1000))

stop
mkdir -p "$RUN/nginx" "$RUN/ca"
# nginx's worker runs as another user and keeps large request bodies under $RUN/nginx: a HOST_RUN
# made by mktemp -d (mode 0700) is opened to it
chmod 755 "$RUN"

# 1. build: the products' assemblies into bin/, their _12 files into 12/ and _layouts/
if [ "$NO_BUILD" != "1" ]; then
  dotnet build "$HOST_DIR/Host.csproj" -nologo -v q
fi

# 2. the registry values SharePoint's setup writes (Mono's file registry: one folder per key)
regvalue() { # regvalue <key path under HKLM, lower case, / separated> <name> <value>
  mkdir -p "$MONO_REGISTRY_PATH/LocalMachine/$1"
  printf '<values>\n<value name="%s"\ntype="string">%s</value>\n</values>\n' "$2" "$3" > "$MONO_REGISTRY_PATH/LocalMachine/$1/values.xml"
}
SETUP=$(grep -o '<Farm [^>]*>' "$SHAREPOINT_FARM_DATA" | head -n 1)
SETUP=$(attr "$SETUP" SetupPath)
regvalue "software/microsoft/shared tools/web server extensions/12.0" Location "$(cd "$(folder "${SETUP:-12}")" && pwd)"
[ -n "$CA" ] && regvalue "software/microsoft/shared tools/web server extensions/12.0/wss" CentralAdministrationURL "$(attr "$CA" Url)"
regvalue "software/microsoft/office server/12.0" BuildVersion "12.0.0.6219"
regvalue "software/microsoft/internet explorer" Version "7.0.5730.13"

# 3. the products' site features, activated on the site collection through the stsadm stand-in
#    as the installer does (their receivers and timer jobs run now, before the servers start)
for feature in ${HOST_FEATURES-1OrgChart 1OrgChartFarmInstaller CysaVik}; do
  mono "$HOST_DIR/bin/stsadm.exe" -o activatefeature -name "$feature" -url "$URL" -force
done

# 4. Mono's configuration without the System.Web.Entity line (that assembly is not in Debian's Mono)
rm -rf "$RUN/mono-config" && mkdir -p "$RUN/mono-config"
cp -r /etc/mono "$RUN/mono-config/"
sed -i '/System.Web.Entity/d' "$RUN/mono-config/mono/4.5/web.config"
export MONO_CFG_DIR="$RUN/mono-config"

# 5. the servers
SITE=$(cd "$(folder "$(attr "$APP" Folder)")" && pwd)
# the site's settings that name this site (the WCF service's site, 1OrgChart's licensing web service) point at the URL served
sed -i "s#\(key=\"\(CysaVikServiceSiteUrl\|1OrgChartLicensingWebServiceUrl\)\" value=\"\)http://[^/]*/#\1$URL#" "$SITE/web.config"
nohup fastcgi-mono-server4 /applications=/:"$SITE/" /socket=tcp:127.0.0.1:$FCGI_PORT > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
cat > "$RUN/nginx.conf" <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 64; }
http {
  access_log $RUN/nginx-access.log;
  client_body_temp_path $RUN/nginx/body; fastcgi_temp_path $RUN/nginx/fastcgi;
  proxy_temp_path $RUN/nginx/proxy; uwsgi_temp_path $RUN/nginx/uwsgi; scgi_temp_path $RUN/nginx/scgi;
  server {
    listen 127.0.0.1:$PORT;
    root $SITE;
    # as SharePoint's IIS, /_layouts and its images without regard to case (/_LAYOUTS/..., /_layouts/Images/... links)
    rewrite ^/(?!_layouts/)(?i)_layouts/(.*)\$ /_layouts/\$1;
    rewrite ^/_layouts/(?!images/)(?i)images/(.*)\$ /_layouts/images/\$1;
    location / {
      index Default.aspx;
      fastcgi_index Default.aspx;
      fastcgi_pass 127.0.0.1:$FCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
nginx -e "$RUN/nginx-error.log" -c "$RUN/nginx.conf" -p "$RUN/nginx/"

# 6. wait for the first page (ASP.NET compiles it on the first request)
i=0
until curl -s -o /dev/null -f "$URL"; do
  i=$((i + 1))
  if [ $i -gt 60 ]; then
    echo "The host did not answer at $URL; see $RUN/fastcgi.log" >&2
    stop
    exit 1
  fi
  sleep 1
done
echo "$URL"
