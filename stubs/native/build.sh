#!/usr/bin/env bash
# Builds the native stand-in into stubs/native/bin, named as the .NET runtime on Linux probes the
# DllImport name "OrientationSensor.dll" (lib<name>.so).
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -Wall -o bin/libOrientationSensor.dll.so OrientationSensor.c
