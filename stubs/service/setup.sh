#!/bin/bash
# Stand-in setup for the driver download service (serve.py beside this file): makes a local CA and
# one certificate for downloadcenter.intel.com and downloadmirror.intel.com, trusts the CA (Debian's
# update-ca-certificates; its hook fills Mono's store too) and maps both names to this machine in
# /etc/hosts. Idempotent; run as root.
set -e
DIR=/etc/driverupdate-service
NAMES="downloadcenter.intel.com downloadmirror.intel.com"
mkdir -p "$DIR"
cd "$DIR"
if [ ! -f ca.crt ] || [ ! -f server.crt ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Driver update service stand-in CA" \
    -keyout ca.key -out ca.crt 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=downloadcenter.intel.com" -keyout server.key -out server.csr 2>/dev/null
  printf "subjectAltName=DNS:%s\n" ${NAMES// /,DNS:} > san.ext
  openssl x509 -req -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 3650 \
    -extfile san.ext -out server.crt 2>/dev/null
fi
if ! cmp -s ca.crt /usr/local/share/ca-certificates/driverupdate-service-ca.crt; then
  cp ca.crt /usr/local/share/ca-certificates/driverupdate-service-ca.crt
  update-ca-certificates >/dev/null 2>&1
fi
for name in $NAMES; do
  grep -qE "^127\.0\.0\.1[[:space:]]+$name\$" /etc/hosts || echo "127.0.0.1 $name" >> /etc/hosts
done
