#!/bin/bash
# Stand-in for the printer, a device: a CUPS queue named send2print, made the default printer,
# that writes each job as PostScript to /var/tmp/send2print/job.ps. Safe to run again.
set -e
conf=/etc/cups/cups-files.conf
if ! grep -q '^FileDevice Yes' $conf; then
    echo 'FileDevice Yes' >> $conf
    pkill -x cupsd && sleep 1 || true
fi
pgrep -x cupsd > /dev/null || cupsd
for i in $(seq 50); do lpstat -r > /dev/null 2>&1 && break; sleep 0.2; done
mkdir -p -m 777 /var/tmp/send2print
lpadmin -p send2print -E -v file:///var/tmp/send2print/job.ps -m drv:///sample.drv/generic.ppd -o Option1=True
lpadmin -d send2print
# Without a Duplex default, Mono sees no duplexer and sends no duplex setting.
lpoptions -p send2print -o Duplex=None
