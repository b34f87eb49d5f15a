#!/usr/bin/env bash
# Starts the program here: builds, starts the backend stand-in (stubs/Server) in the background on a
# free loopback port, runs the phone (stubs/Phone) pointed at it with standard input passed through
# (a terminal or a piped script), and stops the server when the phone ends. The server's log (one
# line per request) goes to the file named on stderr at the start.
set -eu
cd "$(dirname "$0")"
built=$(mktemp "${TMPDIR:-/tmp}/daldevel-build.XXXXXX.log")
{ dotnet build stubs/Phone -nologo -v q && dotnet build stubs/Server -nologo -v q; } >"$built" 2>&1 || { cat "$built" >&2; exit 1; }
rm -f "$built"
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])' 2>/dev/null) || {
  port=5080
  while (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do port=$((port + 1)); done
}
log=$(mktemp "${TMPDIR:-/tmp}/daldevel-server.XXXXXX.log")
dotnet stubs/Server/bin/Debug/net10.0/Server.dll --urls "http://127.0.0.1:$port" </dev/null >"$log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; wait $server 2>/dev/null || true' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do
  kill -0 $server 2>/dev/null || { cat "$log" >&2; exit 1; }
  sleep 0.2
done
echo "backend stand-in: http://127.0.0.1:$port/ (log: $log)" >&2
DALDEVEL_URL="http://127.0.0.1:$port/" DALDEVEL_CEP_URL="http://127.0.0.1:$port/" dotnet run --project stubs/Phone --no-build
