#!/usr/bin/env bash
# Builds the library, its tests and the stand-ins, then runs the tests under Mono inside Xvfb.
# Usage: ./test.sh [xunit.console options, e.g. -class Galsabex.Payments.Tests.Core.QueueAndPoolTests]
set -eo pipefail
cd "$(dirname "$0")"
stubs/kernel32comm/build.sh
dotnet build tests -c Release -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
export MONO_IOMAP=all LANG=C
# The printing tests need CUPS with its PDF printer; a cupsd started here is stopped at the end.
if command -v cupsd > /dev/null; then
	[ "$(LC_ALL=C lpstat -r 2>/dev/null)" = "scheduler is running" ] || trap 'stubs/cups/cups.sh stop' EXIT
	stubs/cups/cups.sh start
fi
log=$(mktemp)
set +e
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
	tests/bin/Release/net48/Galsabex.Payments.Tests.dll -noshadow "$@" 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
set -e
# The runner's summary as one plain line: "tests: N passed, N failed, N skipped".
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$log" |
	awk '{ printf "tests: %d passed, %d failed, %d skipped\n", $1-$3-$4, $3+$2, $4 }'
rm -f "$log"
exit $status
