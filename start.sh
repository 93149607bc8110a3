#!/bin/bash
# Starts the program here under Xvfb (display :99): builds it, sets up the host stand-ins (stubs/host/prepare.sh),
# and inserts the test cards named on the command line (qscd4096, qscd2048, sscd, idprime830b; the first in
# "Virtual PCD 00 00", the second in "Virtual PCD 00 01"), with their certificates put in the user's store.
# Closing the program removes the cards.
set -e
cd "$(dirname "$0")"
dotnet build src/BRABEZO -nologo -v q
. stubs/host/prepare.sh
export DISPLAY=:99
pgrep -f "Xvfb :99" >/dev/null || { (Xvfb :99 -screen 0 800x700x24 >/dev/null 2>&1 &); sleep 1; }
slot=0
for id in "$@"; do
    bash stubs/card/propagate.sh "$id" >/dev/null
    python3 stubs/card/vcard.py "$BRABEZO_WORK/cards/$id.json" $slot &
    slot=$((slot + 1))
done
trap 'kill $(jobs -p) 2>/dev/null' EXIT
mono src/BRABEZO/bin/Debug/net48/BRABEZO.exe
