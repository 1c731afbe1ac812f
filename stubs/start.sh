#!/bin/bash
# Starts the stand-in SNMP devices on 127.0.0.1:
#   1161  snmpsim: one device per data file in stubs/snmpsim, chosen by community
#         (huawei, mikrotik, airos6, airos8, mimosa, datacom, datacom-fans, ufiber)
#   1162  snmpd: this Linux host, community "public" (Generic profile)
# Logs go to /tmp/obvolin-stubs. Run again to restart them.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
tmp=/tmp/obvolin-stubs
mkdir -p "$tmp/cache"
pkill -f "snmpsimd.*127.0.0.1:1161" 2>/dev/null || true
pkill -f "snmpd -f -C -c .*/snmpd.conf" 2>/dev/null || true
sleep 0.5
# snmpsim refuses to run as root: as root it drops to nobody, which needs a writable cache and readable data.
extra=()
if [ "$(id -u)" = 0 ]; then
    chmod 777 "$tmp/cache"
    data="$tmp/data"; rm -rf "$data"; cp -r "$here/snmpsim" "$data"; chmod -R a+rX "$data"
    extra=(--process-user=nobody --process-group=nogroup)
else
    data="$here/snmpsim"
fi
nohup snmpsimd --data-dir="$data" --agent-udpv4-endpoint=127.0.0.1:1161 --cache-dir="$tmp/cache" "${extra[@]}" \
    > "$tmp/snmpsim.log" 2>&1 &
nohup snmpd -f -C -c "$here/snmpd.conf" -Lf "$tmp/snmpd.log" > /dev/null 2>&1 &
# Waits until both answer.
for i in $(seq 1 60); do
    if snmpget -v2c -c huawei -t 1 -r 0 127.0.0.1:1161 1.3.6.1.2.1.1.5.0 >/dev/null 2>&1 &&
       snmpget -v2c -c public -t 1 -r 0 127.0.0.1:1162 1.3.6.1.2.1.1.5.0 >/dev/null 2>&1; then
        echo "stand-ins ready: snmpsim 127.0.0.1:1161, snmpd 127.0.0.1:1162"; exit 0
    fi
    sleep 1
done
echo "stand-ins did not start; see $tmp" >&2; exit 1
