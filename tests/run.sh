#!/usr/bin/env bash
# Builds the setup and runs each of its jobs under mono as a user would, driving the dialogs
# with xdotool; needs an X display, so start it as the README says, under xvfb-run.
cd "$(dirname "$0")/.." && dotnet build -nologo -v q || exit 1

# A fresh HOME whose name holds "ë" and a fresh setup folder whose name holds '&'.
setup() {
  t=$(mktemp -d); s="$t/Tom & Jerry"; mkdir -p "$t/Zoë" "$s"; cp bin/Debug/net48/LorvotoSetup.exe "$s/"
}
run() { HOME="$t/Zoë" timeout 60 mono "$s/LorvotoSetup.exe"; }
win() { w=$(timeout 30 xdotool search --sync --name "$1" 2>/dev/null | head -1) && sleep 1 && [ -n "$w" ]; }
# A dialog that closes on the key press is gone before its release, which xdotool reports as an error.
press() { xdotool key --window "$w" "$1" 2>/dev/null; true; }
# The <Path> of the add-on.xml registered inside folder $1, read by an XML parser.
registered() {
  python3 -c 'import sys, xml.etree.ElementTree as E; print(E.parse(sys.argv[1]).find("AddOn.Component/Path").text)' "$1/Lorvoto Cockpit Camera/add-on.xml"
}

# Starts the setup without the add-on folder, past the first message to "Browse For Folder".
browse() {
  setup; run & pid=$!
  win "P3D add-on path not found" && press Return && win "Browse For Folder"
}

# The add-on folder is found; an add-on.xml left by an earlier run is overwritten, and
# add-on.bat is written in the console code page (437 here).
found() {
  setup; a="$t/Zoë/Prepar3D v4 Add-ons/Lorvoto Cockpit Camera"; mkdir -p "$a"; echo old > "$a/add-on.xml"
  run && [ "$(registered "$t/Zoë/Prepar3D v4 Add-ons")" = "$s/LorvotoCam.exe" ] &&
    [ "$(iconv -f CP437 -t UTF-8 "$s/add-on.bat")" = "$(printf 'del "%s/add-on.xml"\r\nrmdir "%s"' "$a" "$a")" ]
}

# The add-on folder is missing and HOME ("Personal" in the dialog) is chosen.
chosen() {
  browse &&
    xdotool mousemove --window "$w" 100 87 click 1 && press Return && wait $pid &&
    [ "$(registered "$t/Zoë")" = "$s/LorvotoCam.exe" ] && [ -f "$s/add-on.bat" ]
}

# The add-on folder is missing and the dialog is cancelled (Escape), or OK is pressed on
# its first node, Desktop, a folder that doesn't exist (Return): the Error shows, nothing is written.
refused() {
  browse &&
    press "$1" && win "^Error$" && press Return && wait $pid &&
    [ -z "$(find "$t" -name 'add-on.*')" ]
}

pass=0 fail=0
for job in found chosen "refused Escape" "refused Return"; do
  if $job; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAILED: $job"; fi
  kill $pid 2>/dev/null; rm -rf "$t"
done
echo "$pass passed, $fail failed"
[ $fail = 0 ]
