#!/usr/bin/env bash
# Builds everything and runs the tests under Xvfb; the last line is "N passed, N failed".
cd "$(dirname "$0")"
if ! dotnet build Ace.slnx -nologo -v q > out-build.log 2>&1; then
  cat out-build.log; echo "0 passed, 1 failed"; exit 1
fi
rm -f out-build.log out/results.xml
xvfb-run -a -s "-screen 0 1280x1024x24" env MONO_IOMAP=all \
  timeout 1800 mono out/client/xunit.console.exe out/client/Ace.Tests.dll -noshadow -parallel none -appdomains denied -xml out/results.xml
python3 - <<'PY'
import sys, xml.etree.ElementTree as ET
try:
    a = ET.parse("out/results.xml").getroot().find("assembly")
    passed, failed = int(a.get("passed")), int(a.get("failed")) + int(a.get("errors", "0"))
except Exception:
    passed, failed = 0, 1
print(f"{passed} passed, {failed} failed")
sys.exit(1 if failed else 0)
PY
