#!/usr/bin/env bash
# Starts the launcher under Mono: builds it when needed, puts the simulator's stand-in files in
# place where they are missing (overwriting nothing), and runs it with a registry of the user's own.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
exe="$here/bin/Debug/net48/CSFSLaunch2.exe"
if [ ! -f "$exe" ] || [ -n "$(find "$here/CSFSLaunch2.csproj" "$here/src" "$here/stubs" "$here/Airports" -newer "$exe" -print -quit)" ]; then
	dotnet build "$here/CSFSLaunch2.csproj"
fi

# The simulator's stand-in: FS9.cfg under ApplicationData, the base flight under My Documents.
fs9="${XDG_CONFIG_HOME:-$HOME/.config}/Microsoft/FS9"
flights="$HOME/Flight Simulator Files"
mkdir -p "$fs9" "$flights"
[ -e "$fs9/FS9.cfg" ] || cp "$here/stubs/FS9/FS9.cfg" "$fs9/"
for flt in "$here"/stubs/FS9/*.flt; do
	[ -e "$flights/$(basename "$flt")" ] || cp "$flt" "$flights/"
done

export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$HOME/.mono/machine-registry}"
mkdir -p "$MONO_REGISTRY_PATH/LocalMachine/software"
MONO_IOMAP=all exec mono "$exe" "$@"
