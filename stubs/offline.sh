#!/usr/bin/env bash
# Usage: stubs/offline.sh COMMAND...
# Runs COMMAND with stand-ins for the servers that the Check job talks to, on loopback, and stops
# them after; exits with COMMAND's status. In a private mount namespace, a hosts file and a
# resolv.conf of the run are laid over /etc/hosts and /etc/resolv.conf:
#   shop.example.test 127.0.0.2  valid 90 days, three DNS alternative names, CAA records
#   www.shop.example.test 127.0.0.2  the same site, with no CAA records of its own
#   soon.example.test 127.0.0.3  valid 10 days
#   old.example.test  127.0.0.4  expired
#   down.example.test 127.0.0.5  nothing listens
#   whois.cymru.com   127.0.0.1  the whois stand-in (WhoisServer.cs, whois-prefixes.txt), port 43
# dnsmasq on 127.0.0.1 answers names under .test itself, from that hosts file and the CAA records;
# every other name goes on to the machine's own resolver. openssl s_server serves each site with a
# certificate made for this run by a test intermediate CA under a test root, which Mono trusts for
# this run only.
# Needs root, mono-devel, dnsmasq-base and openssl.
set -euo pipefail
stubs=$(cd "$(dirname "$0")" && pwd)
if [ -z "${SSL_CHECKER_OFFLINE:-}" ]; then
    SSL_CHECKER_OFFLINE=1 exec unshare -m "$stubs/offline.sh" "$@"
fi

run=$(mktemp -d)
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true; rm -rf "$run"' EXIT
upstream=$(awk '$1 == "nameserver" { print $2; exit }' /etc/resolv.conf)

# Certificates: a root, an intermediate under it, and a leaf for each site.
ca_ext='basicConstraints=critical,CA:true
keyUsage=critical,keyCertSign,cRLSign'
openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=SSL Checker Test Root CA" \
    -keyout "$run/root.key" -out "$run/root.crt" 2>/dev/null
openssl req -newkey rsa:2048 -nodes -subj "/CN=SSL Checker Test Intermediate CA" \
    -keyout "$run/intermediate.key" -out "$run/intermediate.csr" 2>/dev/null
openssl x509 -req -days 365 -in "$run/intermediate.csr" -CA "$run/root.crt" -CAkey "$run/root.key" \
    -CAcreateserial -extfile <(echo "$ca_ext") -out "$run/intermediate.crt" 2>/dev/null

# site NAME ADDRESS DAYS SUBJECT SAN...: a leaf certificate and an s_server on ADDRESS:443.
site() {
    local name=$1 address=$2 days=$3 subject=$4
    shift 4
    local sans
    sans=$(printf 'DNS:%s,' "$@")
    openssl req -newkey rsa:2048 -nodes -subj "$subject" \
        -keyout "$run/$name.key" -out "$run/$name.csr" 2>/dev/null
    openssl x509 -req -days "$days" -in "$run/$name.csr" -CA "$run/intermediate.crt" \
        -CAkey "$run/intermediate.key" -CAcreateserial -extfile <(echo "subjectAltName=${sans%,}") \
        -out "$run/$name.crt" 2>/dev/null
    openssl s_server -quiet -www -accept "$address:443" -cert "$run/$name.crt" -key "$run/$name.key" \
        -cert_chain "$run/intermediate.crt" >/dev/null 2>&1 &
    pids+=($!)
}
site shop.example.test 127.0.0.2 90 "/C=CZ/L=Praha/O=Example Shop s.r.o./CN=shop.example.test" \
    shop.example.test www.shop.example.test static.shop.example.test
site soon.example.test 127.0.0.3 10 "/CN=soon.example.test" soon.example.test
site old.example.test 127.0.0.4 -1 "/CN=old.example.test" old.example.test

# The test root is trusted and the intermediate known to Mono only in this run's own store.
export XDG_CONFIG_HOME="$run/config"
cert-sync --quiet --user "$run/root.crt" >/dev/null
certmgr -add -c CA "$run/intermediate.crt" >/dev/null

cat /etc/hosts - > "$run/hosts" <<'HOSTS'
127.0.0.1 whois.cymru.com
127.0.0.2 shop.example.test
127.0.0.2 www.shop.example.test
127.0.0.3 soon.example.test
127.0.0.4 old.example.test
127.0.0.5 down.example.test
HOSTS
echo "nameserver 127.0.0.1" > "$run/resolv.conf"
mount --bind "$run/hosts" /etc/hosts
mount --bind "$run/resolv.conf" /etc/resolv.conf

# caa FLAGS TAG VALUE: the record's data in hex, as dnsmasq's --dns-rr takes it.
caa() {
    printf '%02x%02x' "$1" "${#2}"
    printf '%s%s' "$2" "$3" | od -An -tx1 | tr -d ' \n'
}
dnsmasq --keep-in-foreground --user=root --no-resolv --no-hosts --addn-hosts="$run/hosts" \
    --server="$upstream" --local=/test/ --listen-address=127.0.0.1 --bind-interfaces --port=53 \
    --dns-rr=shop.example.test,257,"$(caa 0 issue ca.example.test)" \
    --dns-rr=shop.example.test,257,"$(caa 0 issuewild ';')" \
    --dns-rr=shop.example.test,257,"$(caa 128 iodef mailto:security@shop.example.test)" &
pids+=($!)

mcs -out:"$run/WhoisServer.exe" "$stubs/WhoisServer.cs" >/dev/null
mono "$run/WhoisServer.exe" "$stubs/whois-prefixes.txt" 127.0.0.1 43 &
pids+=($!)

# Wait until every listener answers.
for port in 127.0.0.1/43 127.0.0.1/53 127.0.0.2/443 127.0.0.3/443 127.0.0.4/443; do
    for _ in $(seq 100); do
        (exec 3<>"/dev/tcp/$port") 2>/dev/null && break
        sleep 0.1
    done
done
kill -0 "${pids[@]}" || { echo "offline.sh: a stand-in did not start" >&2; exit 1; }

# Under set -e a failing COMMAND ends the script with its status; the trap stops the stand-ins.
"$@"
