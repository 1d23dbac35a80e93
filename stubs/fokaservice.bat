#!/bin/sh
# Stand-in for cmd.exe running the program's batch file. The program's ./fokaservice.bat has no run
# bit, so Mono finds this one on PATH and runs it in the program's folder; it runs that folder's
# ./fokaservice.bat line by line, with nssm taken from ./nssm.exe there, as cmd.exe does.
nssm() { ./nssm.exe "$@"; }
while IFS= read -r line || [ -n "$line" ]; do
    eval "${line%"$(printf '\r')"}"
done < ./fokaservice.bat
