#!/bin/sh
# Stand-in for cmd.exe running the program's batch file. The program's ./fokaservice.bat has no run
# bit, so Mono finds this one on PATH and runs it in the program's folder; it runs that folder's
# ./fokaservice.bat line by line, with nssm taken from ./nssm.exe there, as cmd.exe does. Like cmd.exe,
# it reads the file in the OEM code page: 437, that of Mono's culture when the locale names no language.
nssm() { ./nssm.exe "$@"; }
iconv -f CP437 -t UTF-8 ./fokaservice.bat | while IFS= read -r line || [ -n "$line" ]; do
    eval "${line%"$(printf '\r')"}"
done
