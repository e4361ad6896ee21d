#!/usr/bin/env bash
# End-to-end check of the example site: starts it with the README's command (example/run.sh),
# logs in as a browser would (form postback with curl), checks the page, the chart and the logout.
set -uo pipefail
cd "$(dirname "$0")/.."
base=http://127.0.0.1:8080
work=$(mktemp -d)
passed=0 failed=0
check() { if eval "$2"; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAILED: $1"; fi; }
# the services are started here, so that this check stops what it started
source scripts/services.sh
trap 'bash example/run.sh stop; stop_services; rm -rf "$work"' EXIT
bash example/run.sh || exit 1
get() { curl -s -c "$work/c" -b "$work/c" -o "$work/$1" -w "%{http_code} %{redirect_url}" "$base/$2"; }
login() {
  get login.html login.aspx > /dev/null
  local args=() f v
  for f in __VIEWSTATE __VIEWSTATEGENERATOR __EVENTVALIDATION; do
    v=$(grep -o "name=\"$f\"[^>]*value=\"[^\"]*\"" "$work/login.html" | sed 's/.*value="//;s/"$//')
    [ -n "$v" ] && args+=(--data-urlencode "$f=$v")
  done
  curl -s -c "$work/c" -b "$work/c" -o "$work/posted.html" -w "%{http_code} %{redirect_url}" "${args[@]}" \
    --data-urlencode "utente=$1" --data-urlencode "password=$2" --data-urlencode "accedi=Accedi" "$base/login.aspx"
}

check "a visitor who isn't logged in goes to login" '[ "$(get home.html Default.aspx)" = "302 $base/login.aspx" ]'
check "a wrong password shows the translated message" '[ "$(login demo sbagliata)" = "200 " ] && grep -q "Utente o password errati" "$work/posted.html"'
check "the right password goes on to the page kept in nextPage" '[ "$(login demo demo)" = "302 $base/Default.aspx" ]'
check "the page shows user, lemma, menu and CdC" '[ "$(get home.html Default.aspx)" = "200 " ] && grep -q "Benvenuto" "$work/home.html" && grep -q "Utente Demo" "$work/home.html" && grep -q "<li>Anagrafiche<ul><li><a href=\"/Default.aspx?vista=clienti\">Clienti</a>" "$work/home.html" && grep -q "<li>Produzione (C2)</li><li>Magazzino (C3)</li>" "$work/home.html"'
check "the chart image and its legend" 'img=$(grep -o "WebCharts/[^\"]*png" "$work/home.html") && grep -q "1) 50% Produzione" "$work/home.html" && [ "$(get chart.png "$img")" = "200 " ] && [ "$(head -c 4 "$work/chart.png" | tail -c 3)" = "PNG" ]'
sid() { awk '$6 == "ASP.NET_SessionId" { print $7 }' "$work/c"; }
check "logout ends the session: back to login, with a new session cookie" 'before=$(sid) && [ "$(get out.html "login.aspx?logout=1")" = "200 " ] && [ "$(get home.html Default.aspx)" = "302 $base/login.aspx" ] && [ -n "$(sid)" ] && [ "$(sid)" != "$before" ]'

echo "example: $passed passed, $failed failed"
[ "$failed" -eq 0 ]
