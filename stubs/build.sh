#!/bin/sh
# Builds the stand-ins and the program, its tests and its example, and puts the stand-ins
# beside each built exe, where Mono finds them.
set -e
cd "$(dirname "$0")"
mkdir -p bin/Flash
gcc -shared -fPIC -Wall -o bin/libX4.so x4.c
gcc -shared -fPIC -Wall -o bin/libDL8.so dl8.c
gcc -shared -fPIC -Wall -o bin/libSiUSBXp.so siusbxp.c
gcc -shared -fPIC -Wall -o bin/liburlmon.so urlmon.c
gcc -shared -fPIC -Wall -o bin/libUSER32.DLL.so user32.c
mcs -nologo -out:bin/Flash/Flash147.exe FlashTool.cs
cp bin/Flash/Flash147.exe bin/Flash/Flash156.exe
cp Flash/dgc147.flash Flash/dgc147.fware Flash/dgc156.usbfw bin/Flash/
for project in ../src ../tests ../examples; do
    [ -d "$project" ] || continue
    dotnet build -nologo -v q "$project"
    cp -r bin/. "$project/bin/Debug/net48/"
done
