#!/usr/bin/env bash
# Stand-in for a PKCS#11 hardware token. Makes a SoftHSM2 token that holds a test RSA key and its
# self-signed certificate, serves only that token through `p11-kit server` (SoftHSM also shows a
# blank slot, which is kept out), puts the folder of p11-kit-client.so on LD_LIBRARY_PATH, exports
# P11_KIT_SERVER_ADDRESS, runs the command it is given, then stops the server.
# State lives in a temporary folder. Usage: stubs/token/with-token.sh COMMAND [ARGS...]
set -euo pipefail
label="SignerLib Test Token"
pin=1234
state=$(mktemp -d)
export SOFTHSM2_CONF="$state/softhsm2.conf"
mkdir "$state/tokens"
echo "directories.tokendir = $state/tokens" > "$SOFTHSM2_CONF"
softhsm=/usr/lib/softhsm/libsofthsm2.so
client=$(ls /usr/lib/*/pkcs11/p11-kit-client.so | head -n 1)

softhsm2-util --init-token --free --label "$label" --so-pin "$pin" --pin "$pin" > /dev/null
openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 365 -subj "/CN=SignerLib Test Token/O=SignerLib" \
    -keyout "$state/key.pem" -out "$state/cert.pem" 2> /dev/null
openssl pkcs8 -topk8 -nocrypt -in "$state/key.pem" -outform DER -out "$state/key.der"
openssl x509 -in "$state/cert.pem" -outform DER -out "$state/cert.der"
for type in privkey cert; do
    pkcs11-tool --module "$softhsm" --token-label "$label" --login --pin "$pin" \
        --write-object "$state/$([ $type = cert ] && echo cert || echo key).der" --type $type --id 01 --label "SignerLib Test" > /dev/null
done

eval "$(p11-kit server --sh --provider "$softhsm" --name "$state/p11-kit.sock" "pkcs11:token=${label// /%20}")"
trap 'p11-kit server --kill > /dev/null 2>&1 || true; rm -rf "$state"' EXIT
export LD_LIBRARY_PATH="$(dirname "$client")${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
"${@}"
