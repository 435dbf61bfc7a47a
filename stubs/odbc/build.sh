#!/bin/sh
# Builds the Access driver stand-in and writes the odbcinst.ini that registers it; point ODBCSYSINI
# at this folder to use it.
cd "$(dirname "$0")" || exit 1
odbc_dir="/usr/lib/$(gcc -print-multiarch)/odbc"
gcc -shared -fPIC -O2 -o libaccessdriver.so accessdriver.c \
  -DSQLITE_DRIVER="\"$odbc_dir/libsqlite3odbc.so\"" \
  -Wl,--no-as-needed -Wl,-rpath,"$odbc_dir" \
  "$odbc_dir/libsqlite3odbc.so" -ldl || exit 1
printf '[Microsoft Access Driver (*.mdb)]\nDescription=Stand-in for the Access driver, handing on to SQLite\nDriver=%s/libaccessdriver.so\n' "$(pwd)" > odbcinst.ini
