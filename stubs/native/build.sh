#!/usr/bin/env bash
# Builds the native stand-ins into stubs/native/bin, named as the .NET runtime on Linux probes the
# DllImport names "OgientationSensor.dll" and "OrientationSensor.dll" (lib<name>.so).
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin
for name in OgientationSensor OrientationSensor; do
    gcc -shared -fPIC -O2 -Wall -o "bin/lib$name.dll.so" "$name.c"
done
