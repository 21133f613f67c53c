#!/usr/bin/env bash
# Installs, once, what is needed to build and test the driver as a 32-bit process:
#   - the 32-bit foreign dpkg architecture (armhf on arm64, i386 on amd64), its libc
#     and a C cross compiler for it (used by tools/cc32) with libcrypto, plus debootstrap;
#   - a minimal 32-bit Debian root holding mono-runtime and the 4.x class libraries,
#     in $MONO32_ROOT (default /opt/mono32), run by tools/mono32;
#   - the reference facades from mono-devel (xunit's assert library needs them);
#   - python3, if it is missing.
# Every step is skipped when its result is already there, so re-running is cheap.
# Run as root. Details go to $MONO32_LOG (default /tmp/setup-runtime.log).
set -euo pipefail

ROOT=${MONO32_ROOT:-/opt/mono32}
LOG=${MONO32_LOG:-/tmp/setup-runtime.log}
case "$(dpkg --print-architecture)" in
  arm64) ARCH=armhf GCC=gcc-arm-linux-gnueabihf ;;
  amd64) ARCH=i386 GCC=gcc-i686-linux-gnu ;;
  *) echo "setup-runtime: unsupported machine $(dpkg --print-architecture)" >&2; exit 1 ;;
esac
SUITE=$(. /etc/os-release && echo "${VERSION_CODENAME:-bookworm}")
MONO_PKGS=mono-runtime,libmono-system4.0-cil,libmono-system-xml4.0-cil,libmono-system-xml-linq4.0-cil,libmono-system-core4.0-cil,libmono-system-configuration4.0-cil
export DEBIAN_FRONTEND=noninteractive

step() { echo "setup-runtime: $*"; echo "== $*" >>"$LOG"; }
run() { "$@" >>"$LOG" 2>&1 || { echo "setup-runtime: failed: $* (see $LOG)" >&2; exit 1; }; }
updated=
apt_update() { [ -n "$updated" ] || run apt-get -q -o DPkg::Lock::Timeout=600 update; updated=1; }
apt_install() { apt_update; run apt-get -q -y -o DPkg::Lock::Timeout=600 install "$@"; }
installed() { for p; do dpkg-query -W -f='${Status}\n' "$p" 2>/dev/null | grep -q 'ok installed' || return 1; done; }

if ! command -v python3 >/dev/null; then step "installing python3"; apt_install python3; fi

if ! dpkg --print-foreign-architectures | grep -qx "$ARCH"; then
  step "adding dpkg architecture $ARCH"; run dpkg --add-architecture "$ARCH"; updated=
fi

PKGS=("libc6:$ARCH" "libgcc-s1:$ARCH" "libssl-dev:$ARCH" "$GCC" debootstrap)
if ! installed "${PKGS[@]}"; then step "installing ${PKGS[*]}"; apt_install "${PKGS[@]}"; fi

if [ ! -e "$ROOT/.mono32-root-ok" ]; then
  # Same mirror as apt on this machine uses for the main suite.
  mirror() { apt-get indextargets --format '$(REPO_URI)' "Release: $SUITE" 'Target-Of: deb' | head -n1; }
  MIRROR=$(mirror); [ -n "$MIRROR" ] || { apt_update; MIRROR=$(mirror); }
  [ -n "$MIRROR" ] || { echo "setup-runtime: no apt source for $SUITE" >&2; exit 1; }
  step "bootstrapping 32-bit mono ($ARCH, $SUITE) into $ROOT from $MIRROR"
  rm -rf "$ROOT.tmp"
  run debootstrap --arch="$ARCH" --variant=minbase --foreign --include="$MONO_PKGS" "$SUITE" "$ROOT.tmp" "$MIRROR"
  # Unpack every package (no maintainer scripts are run; none is needed to run mono).
  for deb in "$ROOT.tmp"/var/cache/apt/archives/*.deb; do
    dpkg-deb --fsys-tarfile "$deb" | tar -x --keep-directory-symlink -C "$ROOT.tmp"
  done
  # The loader is the host's (/lib/ld-linux-*.so from libc6:$ARCH), so libc must be
  # the host's too: drop the root's copy, which may be an older build.
  dpkg-deb --fsys-tarfile "$ROOT.tmp"/var/cache/apt/archives/libc6_*.deb | tar -t | grep -v '/$' |
    (cd "$ROOT.tmp" && xargs -r rm -f)
  rm -f "$ROOT.tmp"/var/cache/apt/archives/*.deb
  rm -rf "$ROOT" && mv "$ROOT.tmp" "$ROOT" && touch "$ROOT/.mono32-root-ok"
fi

if [ ! -e "$ROOT/usr/lib/mono/4.5/Facades/System.Runtime.dll" ]; then
  step "adding facades from mono-devel"
  apt_update
  tmp=$(mktemp -d)
  (cd "$tmp" && run apt-get -q download mono-devel)   # Architecture: all, so no :$ARCH
  dpkg-deb --fsys-tarfile "$tmp"/mono-devel_*.deb | tar -x -C "$ROOT" ./usr/lib/mono/4.5/Facades
  rm -rf "$tmp"
fi

echo "setup-runtime: ready ($ROOT, $ARCH) in ${SECONDS}s"
