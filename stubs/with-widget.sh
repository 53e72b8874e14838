#!/usr/bin/env bash
# Runs a command with the widget stand-in (stubs/WidgetStandIn, not the real widget) attached:
# socat joins a pseudo-terminal, linked as /dev/ttyUSB0, to the stand-in, and the command runs in a
# private mount namespace where a tmpfs over /sys/class/tty holds only ttyUSB0, so that
# SerialPort.GetPortNames() lists the stand-in's port and nothing else.
# Usage: stubs/with-widget.sh COMMAND [ARGS...]   (as root; needs socat and unshare)
set -eu
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/WidgetStandIn" -o "$here/WidgetStandIn/bin/run" -nologo -v q >&2

rm -f /dev/ttyUSB0
socat PTY,link=/dev/ttyUSB0,rawer EXEC:"dotnet $here/WidgetStandIn/bin/run/WidgetStandIn.dll" &
socat_pid=$!
trap 'kill $socat_pid 2>/dev/null; wait $socat_pid 2>/dev/null || true; rm -f /dev/ttyUSB0' EXIT
for _ in $(seq 100); do [ -e /dev/ttyUSB0 ] && break; sleep 0.1; done
# Held open here, so that socat keeps the line when the command closes and reopens the port.
exec 3<>/dev/ttyUSB0

status=0
unshare -m sh -c 'mount -t tmpfs tty /sys/class/tty && mkdir -p /sys/class/tty/ttyUSB0/device/tty && exec "$@"' sh "$@" || status=$?
exit $status
