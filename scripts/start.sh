#!/bin/bash
# Builds the service and starts it with the stand-ins it needs: http://127.0.0.1:8080/ServiceRest.svc
set -e
cd "$(dirname "$0")/.."
bash scripts/install.sh
bash stubs/SqlServer/start.sh
dotnet build src/BraneVex.csproj > /tmp/branevex-build.log || { cat /tmp/branevex-build.log; exit 1; }
for f in Facebook:facebook Twitterizer:twitter GooglePlus:googleplus; do
    [ -f "src/App_Data/${f#*:}.json" ] || cp "stubs/${f%:*}/sample.json" "src/App_Data/${f#*:}.json"
done
pkill -f 'nginx -p .* -c scripts/nginx.conf' || true
pkill -f fastcgi-mono-server4 || true
sleep 1
export MONO_IOMAP=all
nohup fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 > /tmp/branevex-fastcgi.log 2>&1 &
nginx -p "$PWD/" -c scripts/nginx.conf
for i in $(seq 120); do
    curl -sf -o /dev/null 'http://127.0.0.1:8080/ServiceRest.svc/ApplauseRate?id=0' && break
    [ "$i" = 120 ] && { echo "The service did not answer; see /tmp/branevex-fastcgi.log" >&2; exit 1; }
    sleep 1
done
echo "Service started: http://127.0.0.1:8080/ServiceRest.svc (example: curl 'http://127.0.0.1:8080/ServiceRest.svc/ApplauseRate?id=1')"
