#!/usr/bin/env bash
# Builds the library and runs the test suite on Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet test tests/BackEnd.Tests
