#!/bin/sh
# Starts MiteRia under mono-service (the stand-in for the Windows service control manager) with
# the stand-in native libraries next to MiteRia.exe, the shipped settings in a private Mono
# registry and the run folder (default ./run) as working and storage directory.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
bin=$root/src/bin/Debug/net48
run=${MITERIA_RUN:-$root/run}
mkdir -p "$run"
rm -rf "$run/registry" && cp -r "$bin/Settings/registry" "$run/registry"
# Library paths in the settings are written as @BIN@/lib<Name>.so: the program folder.
find "$run/registry" -name values.xml -exec sed -i "s|@BIN@|$bin|g" {} +
cd "$run"
export MONO_REGISTRY_PATH="$run/registry" MONO_IOMAP=all
exec mono-service --no-daemon -l:"$run/miteria.lock" -d:"$run" "$bin/MiteRia.exe"
