#!/bin/sh
# Starts the editor under Mono. Arguments pass through: /f FILE, /exm FILE, /admin.
# The device client stand-in is put where the code looks for it (\honeywell\ maps to /honeywell/).
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p /honeywell && cp "$here/stubs/EZConfigPPC.exe" /honeywell/EZConfigPPC.exe
MONO_IOMAP=all exec mono "$here/EZConfigEditor/bin/Debug/net48/EZConfig_Editor.exe" "$@"
