#!/bin/bash
# Starts the loopback test mail servers for 004_misaLin (Debian's dovecot-imapd, dovecot-lmtpd, postfix;
# installs nothing): dovecot with IMAP on 127.0.0.1:$IMAP_PORT (no TLS, plain login), LMTP and SASL auth
# for postfix, accounts from ./users; postfix with SMTP on 127.0.0.1:$SMTP_PORT (AUTH required, no TLS)
# delivering @localhost by LMTP into dovecot's maildirs. Run as root. Again = a fresh start with empty
# mailboxes. "start.sh stop" stops both. Everything it writes lives in $MAILSERVERS_DIR.
set -euo pipefail
HERE=$(cd "$(dirname "$0")" && pwd)
D=${MAILSERVERS_DIR:-/tmp/rentarix-mailservers}
IMAP_PORT=${IMAP_PORT:-10143}
SMTP_PORT=${SMTP_PORT:-10025}
die() { echo "start.sh: $*" >&2; exit 1; }
open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
waitfor() { for _ in $(seq 100); do "$@" && return 0; sleep 0.1; done; return 1; }
gone() { ! [ -d "/proc/$1" ] || grep -q '^State:.*Z' "/proc/$1/status" 2>/dev/null; }

# stop what an earlier start left running (only this instance, found by its own pid files)
[ -f "$D/postfix/main.cf" ] && postfix -c "$D/postfix" status >/dev/null 2>&1 && postfix -c "$D/postfix" stop
if pid=$(cat "$D/run/master.pid" 2>/dev/null) && [ "$(readlink "/proc/$pid/exe")" = /usr/sbin/dovecot ]; then
  dovecot -c "$D/dovecot.conf" stop
  waitfor gone "$pid" || die "dovecot $pid did not stop"
fi
[ "${1:-}" = stop ] && exit 0
[ "$(id -u)" = 0 ] || die "must run as root"
! open "$IMAP_PORT" && ! open "$SMTP_PORT" || die "port $IMAP_PORT or $SMTP_PORT is in use"

rm -rf "${D:?}"/{run,state,spool,data,postfix,mail}
mkdir -p "$D"/{run,state,spool,postfix,mail}
chown mail:mail "$D/mail"
fill() { sed -e "s|@D@|$D|g" -e "s|@IMAP_PORT@|$IMAP_PORT|" -e "s|@SMTP_PORT@|$SMTP_PORT|" "$HERE/$1" > "$2"; }
fill dovecot.conf "$D/dovecot.conf"
fill main.cf "$D/postfix/main.cf"
fill master.cf "$D/postfix/master.cf"
grep -v '^#' "$HERE/users" > "$D/users"
chown root:dovecot "$D/users" && chmod 640 "$D/users"
sed -n 's/^\([^#:]*\):.*/\1 OK/p' "$D/users" > "$D/postfix/vmailbox"

# dovecot keeps the stderr it starts with open for good: a file, so a caller's pipe sees its end
dovecot -c "$D/dovecot.conf" </dev/null >/dev/null 2>"$D/dovecot.stderr" || die "dovecot: $(cat "$D/dovecot.stderr")"
waitfor test -S "$D/run/lmtp" && waitfor open "$IMAP_PORT" || die "dovecot did not come up, see $D/dovecot.log"
postfix -c "$D/postfix" check && postfix -c "$D/postfix" start </dev/null || die "postfix: see $D/postfix.log"
waitfor open "$SMTP_PORT" || die "postfix did not come up, see $D/postfix.log"
echo "start.sh: IMAP 127.0.0.1:$IMAP_PORT, SMTP 127.0.0.1:$SMTP_PORT, accounts: $(cut -d: -f1 "$D/users" | xargs)"
