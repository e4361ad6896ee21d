#!/usr/bin/env bash
# The README's test command: builds the library, starts what the tests need when it is not
# running (scripts/services.sh), runs the tests on Mono, then stops what it started.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
source scripts/services.sh
trap stop_services EXIT

# a new test database each run: the tests make it from sql/schema.sql through dbUpdateManager
su postgres -c "dropdb --if-exists --force backendtest"
dotnet test tests/BackEnd.Tests
