# Stand-in for the Windows host the program expects, set up under Mono (sourced by stubs/start.sh and tests/run.sh):
# pcscd with Debian's vpcd readers, the test CA and cards (stubs/card), the .NET 4.5+ "Release" registry value
# that Check45IsPresent reads, the minidriver file whose version CheckMinidriver reads (/axaltocm.dll under Mono:
# the minidriver stand-in's DLL carries that version), Mono's trust of the test CA's TLS certificate, the
# xdg-open stand-in on PATH, and the CA web service stand-in (stubs/ca) on https://localhost.
root=$(cd "$(dirname "${BASH_SOURCE[0]}")/../.." && pwd)
export BRABEZO_WORK=${BRABEZO_WORK:-/tmp/brabezo}
export PATH="$root/stubs/host:$PATH"
pgrep -x pcscd >/dev/null || pcscd
python3 "$root/stubs/card/mkcards.py" >/dev/null
csharp -e 'Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full").SetValue("Release", 528040);'
cp "$root/src/BRABEZO/bin/Debug/net48/MinidriverInteropLib.dll" /axaltocm.dll
cert-sync --quiet --user "$BRABEZO_WORK/ca.crt"
if ! pgrep -f "ca_service.py serve" >/dev/null; then
    nohup python3 "$root/stubs/ca/ca_service.py" serve >/dev/null 2>&1 &
    sleep 1
fi
