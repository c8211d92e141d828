#!/bin/sh
# Starts the installer wizard against the stand-in farm.
#   001_OrgChartInstaller/start.sh [--operation=NAME] [--target=URL]... [--keyfile=PATH] [--auto[=SECONDS]] [--abort=SECONDS]
# (on a desktop; without one: xvfb-run -a 001_OrgChartInstaller/start.sh ...). Arguments preset the
# wizard's pages; --auto presses Next by itself and closes SECONDS after the completion page.
# Environment: SHAREPOINT_FARM_DATA (default .run/farm.xml, a copy of farm.xml made on the first
# start), MONO_REGISTRY_PATH (default .run/registry), NO_BUILD=1 to skip the build.
# It builds, fills the farm's setup folder (12/TEMPLATE/FEATURES) with the features the packages
# hold, writes the registry values SharePoint's setup writes, puts the stsadm stand-in where the
# installer starts it (CommonProgramFiles, which is empty on Mono, + \Microsoft Shared\...\stsadm.exe)
# and runs the wizard under Mono.
set -e
DIR=$(cd "$(dirname "$0")" && pwd)
ROOT=$(dirname "$DIR")
RUN="$DIR/.run"
BIN="$DIR/bin/Debug/net48"
mkdir -p "$RUN"
[ -n "$SHAREPOINT_FARM_DATA" ] || { [ -f "$RUN/farm.xml" ] || cp "$DIR/farm.xml" "$RUN/farm.xml"; SHAREPOINT_FARM_DATA="$RUN/farm.xml"; }
export SHAREPOINT_FARM_DATA=$(cd "$(dirname "$SHAREPOINT_FARM_DATA")" && pwd)/$(basename "$SHAREPOINT_FARM_DATA")
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$RUN/registry}"
export MONO_IOMAP=all

if [ "$NO_BUILD" != "1" ]; then
  dotnet build "$ROOT/OrgChart.slnx" -nologo -v q >&2
fi

attr() { # attr <element text> <name>: an attribute's value
  printf '%s' "$1" | sed -n "s/.*[[:space:]]$2=\"\([^\"]*\)\".*/\1/p"
}
FARM_DIR=$(dirname "$SHAREPOINT_FARM_DATA")
SETUP=$(attr "$(grep -o '<Farm [^>]*>' "$SHAREPOINT_FARM_DATA" | head -n 1)" SetupPath)
SETUP="$FARM_DIR/${SETUP:-12}"
CA=$(attr "$(grep -o '<WebApplication [^>]*CentralAdministration="true"[^>]*>' "$SHAREPOINT_FARM_DATA" | head -n 1)" Url)

# the features of the product and the licence manager, as deploying their packages installs them
mkdir -p "$SETUP/TEMPLATE/FEATURES"
for features in "$ROOT/stubs/SyviTra/FEATURES" $(find "$ROOT"/0*_* -type d -name FEATURES -not -path '*/bin/*' -not -path '*/obj/*' -not -path '*/.run/*'); do
  cp -r "$features/." "$SETUP/TEMPLATE/FEATURES/"
done
# feature receivers are loaded from the products' build output
SHAREPOINT_ASSEMBLY_PATH=$(ls -d "$ROOT"/0*_*/bin/Debug/net48 2>/dev/null | tr '\n' ':')
export SHAREPOINT_ASSEMBLY_PATH

# the registry values SharePoint's setup writes (Mono's file registry: one folder per key)
regvalue() { # regvalue <key path under HKLM, lower case, / separated> <name> <value>
  mkdir -p "$MONO_REGISTRY_PATH/LocalMachine/$1"
  printf '<values>\n<value name="%s"\ntype="string">%s</value>\n</values>\n' "$2" "$3" > "$MONO_REGISTRY_PATH/LocalMachine/$1/values.xml"
}
regvalue "software/microsoft/shared tools/web server extensions/12.0" Location "$SETUP"
regvalue "software/microsoft/shared tools/web server extensions/12.0/wss" CentralAdministrationURL "$CA"

# stsadm where the installer starts it: CommonProgramFiles + "\Microsoft Shared\web server
# extensions\12\BIN\stsadm.exe" is, on Mono, a file name with backslashes that Process.Start looks
# up on PATH; found in a folder, it checks the same path with slashes there too and runs the first
# with Mono (the stand-in's folder being that folder). Both are made in .run/stsadm, put on PATH.
STSADM_SRC="$ROOT/stubs/stsadm/bin/Debug/net48"
STSADM="$RUN/stsadm"
mkdir -p "$STSADM/Microsoft Shared/web server extensions/12/BIN"
cp "$STSADM_SRC/stsadm.exe" "$STSADM/Microsoft Shared/web server extensions/12/BIN/stsadm.exe"
cp "$STSADM_SRC/stsadm.exe" "$STSADM/\\Microsoft Shared\\web server extensions\\12\\BIN\\stsadm.exe"
cp "$STSADM_SRC/Microsoft.SharePoint.dll" "$STSADM/"
chmod +x "$STSADM/Microsoft Shared/web server extensions/12/BIN/stsadm.exe" "$STSADM/\\Microsoft Shared\\web server extensions\\12\\BIN\\stsadm.exe"
export PATH="$STSADM:$PATH"

cd "$BIN"
exec mono OrgChartInstaller.exe "$@"
