#!/usr/bin/env bash
# Builds the application and the tests, then runs the tests (they start the site on port 8090
# with fresh databases through run.sh). Prints "N passed, N failed" at the end.
set -euo pipefail
root="$(cd "$(dirname "$0")" && pwd)"
cd "$root"
dotnet build src/Ecommerce.csproj -nologo -v q -clp:ErrorsOnly
dotnet build tests/Ecommerce.Tests/Ecommerce.Tests.csproj -nologo -v q -clp:ErrorsOnly
runner="$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe | head -1)"
mkdir -p run
status=0
mono "$runner" tests/Ecommerce.Tests/bin/Ecommerce.Tests.dll -xml run/test-results.xml "$@" || status=$?
python3 - run/test-results.xml <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
print("%s passed, %s failed, %s skipped" % (a.get('passed'), int(a.get('failed')) + int(a.get('errors')), a.get('skipped')))
PY
exit $status
