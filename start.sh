#!/usr/bin/env bash
# Starts Mu under mono with the stand-ins of stubs/: the user32 stand-in on the library path, the
# stand-in browser registered as the default one, the update server's stand-in on port 8765, and,
# where there is no display, Xvfb with a tray (trayer) for the icon.
set -e
cd "$(dirname "$0")"
[ -f Mu/src/bin/Debug/net48/Mu.exe ] && [ -f stubs/build/libuser32.so ] || ./build.sh
mkdir -p /tmp/mu-stubs && cp stubs/browser.exe /tmp/mu-stubs/
key=/etc/mono/registry/ClassesRoot/http/shell/open/command  # Mono's HKEY_CLASSES_ROOT\HTTP\...
mkdir -p "$key"
echo '<values><value name="" type="string">&quot;/tmp/mu-stubs/browser.exe&quot; &quot;%1&quot;</value></values>' > "$key/values.xml"
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
if ! python3 -c 'import socket; socket.create_connection(("127.0.0.1", 8765), 1)' 2>/dev/null; then
  python3 stubs/update_server.py --port 8765 & pids+=($!)
fi
if [ -z "$DISPLAY" ]; then
  export DISPLAY=:${MU_DISPLAY:-77}
  Xvfb "$DISPLAY" -screen 0 1280x1024x24 -nolisten tcp & pids+=($!)
  sleep 1
  trayer --edge top --align right --widthtype pixel --width 64 --heighttype pixel --height 24 & pids+=($!)
fi
export MONO_IOMAP=all LD_LIBRARY_PATH="$PWD/stubs/build${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
rc=0; mono Mu/src/bin/Debug/net48/Mu.exe "$@" || rc=$?
# Mu restarts itself in a new process after removing a corrupt settings file: the stand-ins stay for it.
while pgrep -f 'net48/Mu\.exe' >/dev/null; do sleep 1; done
exit $rc
