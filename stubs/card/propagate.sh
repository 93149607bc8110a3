# Stand-in for Windows' certificate propagation: puts card <id>'s certificate with its key into CurrentUser/My (Mono).
# Usage: bash stubs/card/propagate.sh <id>   (re-running only rewrites the same store files)
set -e
C="${BRABEZO_WORK:-/tmp/brabezo}/cards/$1"
certmgr -add -c My "$C.cer" </dev/null
certmgr -importKey -c -p 1234 My "$C.pfx" </dev/null
