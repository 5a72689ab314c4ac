#!/usr/bin/env bash
# Stand-in for a Windows printer: the CUPS scheduler with the PDF printer of cups-pdf (Debian packages
# cups, printer-driver-cups-pdf; poppler-utils reads the files back). Mono's PrinterSettings lists its
# printers, and a job printed on PDF becomes a file in ~/PDF of the user who printed it.
# Usage: cups.sh start   start cupsd unless it runs; add the printer PDF and make it the default
#        cups.sh stop    stop the cupsd that "start" started (none if it was already running)
set -euo pipefail
export LC_ALL=C
pidfile=/tmp/galsabex-cupsd.pid
case "${1:-}" in
start)
	if [ "$(lpstat -r 2>/dev/null)" != "scheduler is running" ]; then
		setsid cupsd -f < /dev/null > /dev/null 2>&1 &
		echo $! > "$pidfile"
		for i in $(seq 100); do [ "$(lpstat -r 2>/dev/null)" = "scheduler is running" ] && break; sleep 0.1; done
	fi
	lpstat -p PDF > /dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd -E 2> /dev/null
	[ "$(lpstat -d)" = "system default destination: PDF" ] || lpadmin -d PDF
	;;
stop)
	if [ -f "$pidfile" ]; then kill "$(cat "$pidfile")" 2> /dev/null || true; rm -f "$pidfile"; fi
	;;
*)
	echo "usage: $0 start|stop" >&2; exit 2
	;;
esac
