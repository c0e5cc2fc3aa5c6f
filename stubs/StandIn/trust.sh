#!/usr/bin/env bash
# Stands in for the public certificate authority behind the real central server's certificate:
# makes once a self-signed certificate for localhost (CN and SAN) into mono's HttpListener folder
# (~/.config/.mono/httplistener/443.cer and 443.pvk, used for https on port 443) and adds it to
# mono's trusted roots of this user (~/.config/.mono/new-certs/Trust, read by mono's TLS), so that
# a certificate check without policy errors passes. Safe to run again; needs openssl.
set -euo pipefail
mono_dir="${XDG_CONFIG_HOME:-$HOME/.config}/.mono"
cer="$mono_dir/httplistener/443.cer"
pvk="$mono_dir/httplistener/443.pvk"
mkdir -p "$mono_dir/httplistener" "$mono_dir/new-certs/Trust"
if [ ! -s "$cer" ] || [ ! -s "$pvk" ]; then
  work="$(mktemp -d)"
  trap 'rm -rf "$work"' EXIT
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" \
    -keyout "$work/key.pem" -out "$work/cert.pem" 2>/dev/null
  openssl rsa -in "$work/key.pem" -outform PVK -pvk-none -out "$pvk" 2>/dev/null
  openssl x509 -in "$work/cert.pem" -outform DER -out "$cer"
fi
hash="$(openssl x509 -inform DER -in "$cer" -noout -subject_hash)"
openssl x509 -inform DER -in "$cer" -out "$mono_dir/new-certs/Trust/$hash.0"
