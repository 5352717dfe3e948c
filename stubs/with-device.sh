#!/usr/bin/env bash
# Launcher for the simulated XD One / XD One Plus (stubs/XdOnePlusDevice), which stand in for real
# devices on USB serial: it makes each one look like a USB modem to the unchanged code, runs CMD,
# and removes the devices and links when CMD ends.
#
#   stubs/with-device.sh [--device MODEL:SERIAL[:RECORDS[:NAME[:DEADLINE_DAYS[:DUST_LEVEL]]]]]... CMD [ARGS...]
#
# MODEL is XdOne or XdOnePlus, SERIAL two letters and five digits, RECORDS the number of records the
# device has logged when it starts (default 240), NAME its device name, DEADLINE_DAYS the days to its
# compliance check deadline (default 60), DUST_LEVEL the PM10 peak in µg/m³ of the test dust its
# compliance checks see (default 3.6 to 5.2 times its background, set by its serial: checks pass).
# Without --device it starts
#   XdOne:XD00001:240:Simulated XD One  and  XdOnePlus:XP00002:240:Simulated XD One Plus
# The code lists only ports that SerialPort.GetPortNames() returns, and off Windows keeps only
# /dev/cu.usbmodem* and /dev/ttyACM*. On Linux GetPortNames() lists /dev/NAME for each /sys/class/tty/NAME that has
# device/tty. So for each device: a socat pty pair (the device program holds one end), a link
# /dev/cu.usbmodem... to the other end, and, in a private mount namespace, a tmpfs over
# /sys/class/tty holding cu.usbmodem.../device/tty/; CMD runs inside that namespace.
# Device output (a ready line, LED identify, settings written, bootloader) goes to stderr.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
export PATH="$here/bin:$PATH" # stubs/bin/xdg-open stands in for the desktop's "open with the default app"

devices=()
while [[ $# -gt 0 && $1 == --* ]]; do
    case $1 in
        --device) devices+=("$2"); shift 2 ;;
        --) shift; break ;;
        *) echo "with-device.sh: unknown option $1" >&2; exit 2 ;;
    esac
done
if [[ $# -eq 0 ]]; then
    sed -n '2,13p' "$0" >&2
    exit 2
fi
[[ ${#devices[@]} -gt 0 ]] || devices=("XdOne:XD00001:240:Simulated XD One" "XdOnePlus:XP00002:240:Simulated XD One Plus")

if ! command -v socat >/dev/null; then
    apt-get update -qq && apt-get install -y -qq socat >/dev/null
fi

dotnet build "$here/XdOnePlusDevice/XdOnePlusDevice.csproj" -nologo -v q -clp:NoSummary >&2

work=$(mktemp -d /tmp/with-device.XXXXXX)
pids=()
links=()
cleanup() {
    [[ ${#pids[@]} -gt 0 ]] && kill "${pids[@]}" 2>/dev/null
    wait 2>/dev/null
    [[ ${#links[@]} -gt 0 ]] && rm -f "${links[@]}"
    rm -rf "$work"
}
trap cleanup EXIT
trap 'exit 130' INT TERM
# Run from a copy, so that CMD may rebuild the solution while the devices run.
cp -r "$here/XdOnePlusDevice/bin/Debug/net10.0" "$work/bin"
dll="$work/bin/XdOnePlusDevice.dll"

i=0
for spec in "${devices[@]}"; do
    i=$((i + 1))
    IFS=: read -r model serial records name deadline dust <<<"$spec"
    socat -d -d "pty,raw,echo=0,link=$work/device$i" "pty,raw,echo=0,link=$work/app$i" 2>"$work/socat$i.log" &
    pids+=($!)
    for _ in $(seq 50); do [[ -e $work/device$i && -e $work/app$i ]] && break; sleep 0.1; done
    port="/dev/cu.usbmodem$$$i"
    ln -sfn "$(readlink -f "$work/app$i")" "$port"
    links+=("$port")
    dotnet "$dll" --port "$work/device$i" --serial "$serial" --model "$model" --records "${records:-240}" \
        ${name:+--name "$name"} ${deadline:+--deadline-days "$deadline"} \
        ${dust:+--dust-level "$dust"} > >(tee "$work/out$i" >&2) 2>&1 &
    pids+=($!)
    # A device that stops is unplugged: its link goes, and so (below) does its port.
    (while kill -0 "${pids[-1]}" 2>/dev/null; do sleep 1; done; rm -f "$port") &
    pids+=($!)
    for _ in $(seq 300); do grep -q ' ready on ' "$work/out$i" 2>/dev/null && break; sleep 0.1; done
    grep -q ' ready on ' "$work/out$i" || { echo "with-device.sh: device $serial did not start" >&2; exit 1; }
    echo "with-device.sh: $serial on $port" >&2
done

export WITH_DEVICE_PORTS="${links[*]}"
# Exports are "opened" with the desktop's default app: stubs/bin/xdg-open records the path instead.
export PATH="$here/bin:$PATH"
set +e
unshare -m --propagation private bash -c '
    mount -t tmpfs tmpfs /sys/class/tty || exit 1
    for port in $WITH_DEVICE_PORTS; do mkdir -p "/sys/class/tty/${port#/dev/}/device/tty"; done
    while kill -0 $$ 2>/dev/null; do
        for port in $WITH_DEVICE_PORTS; do [[ -L $port ]] || rm -rf "/sys/class/tty/${port#/dev/}"; done
        sleep 1
    done >/dev/null 2>&1 &
    exec "$@"' with-device "$@"
rc=$?
exit $rc
