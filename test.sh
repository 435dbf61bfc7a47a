#!/bin/sh
# Builds everything and runs every test: the Access driver stand-in, the site stand-in, the
# program and its tests (xunit under Mono, with a virtual display for the forms).
cd "$(dirname "$0")" || exit 1
sh stubs/odbc/build.sh || exit 1
export ODBCSYSINI="$PWD/stubs/odbc" MONO_IOMAP=all
exec timeout 900 xvfb-run -a dotnet test tests/E2Explorer.Tests --logger "console;verbosity=normal"
