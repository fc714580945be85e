#!/usr/bin/env bash
# Builds the site and runs it in the foreground: fastcgi-mono-server4 (Mono's ASP.NET host) behind nginx,
# listening on http://127.0.0.1:${PORT:-8080}/. Ctrl-C or SIGTERM stops both servers.
#   PORT=8081 ./start.sh      another port (the FastCGI port is PORT+1000)
#   SKIP_BUILD=1 ./start.sh   run the last build as it is
set -euo pipefail

ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
SITE="${SITE:-$ROOT/src}"
PORT="${PORT:-8080}"
FCGI_PORT="${FCGI_PORT:-$((PORT + 1000))}"
SCRATCH="$ROOT/.scratch/site-$PORT"

export MONO_IOMAP=all

if [ "${SKIP_BUILD:-0}" != "1" ]; then
    dotnet build "$SITE/LandmarkWeb.csproj" -c Release -nologo
fi

# Mail is written as .eml files to App_Data/mail (src/Web.config, system.net/mailSettings).
mkdir -p "$SITE/App_Data/mail"

rm -rf "$SCRATCH"
mkdir -p "$SCRATCH/temp"
sed -e "s#@PORT@#$PORT#g" -e "s#@FCGI_PORT@#$FCGI_PORT#g" -e "s#@SITE@#$SITE#g" -e "s#@SCRATCH@#$SCRATCH#g" \
    "$ROOT/nginx.conf.template" > "$SCRATCH/nginx.conf"

FCGI_PID=""
NGINX_PID=""
stop()
{
    trap - INT TERM EXIT
    [ -n "$NGINX_PID" ] && kill "$NGINX_PID" 2>/dev/null || true
    [ -n "$FCGI_PID" ] && kill "$FCGI_PID" 2>/dev/null || true
    wait 2>/dev/null || true
}
trap 'stop; exit 0' INT TERM
trap stop EXIT

fastcgi-mono-server4 /applications=/:"$SITE" /socket=tcp:127.0.0.1:"$FCGI_PORT" &
FCGI_PID=$!

nginx -c "$SCRATCH/nginx.conf" -p "$SCRATCH" -e "$SCRATCH/error.log" -g "daemon off;" &
NGINX_PID=$!

echo "Site: http://127.0.0.1:$PORT/ (FastCGI on 127.0.0.1:$FCGI_PORT, logs in $SCRATCH)"

# Run until either server ends (or a signal arrives); the other one is stopped on the way out.
set +e
wait -n "$FCGI_PID" "$NGINX_PID"
exit $?
