#!/bin/sh
# Starts the program against the stand-ins in stubs/: builds the Access driver stand-in and points
# unixODBC at it, starts the site stand-in on 127.0.0.1:${PORT:-8008} with a copy of its data, sets
# the Proxy setting that the client loads before logon (Configuration row Proxy of UserId 0) and
# the default proxy (for the node-statistics upload) to it, and runs the program from the folder
# that holds its database. Log on to http://127.0.0.1:${PORT:-8008}/ as a user of
# stubs/SiteServer/site-data.xml.
cd "$(dirname "$0")" || exit 1
port=${PORT:-8008}
sh stubs/odbc/build.sh || exit 1
dotnet build -v q src/E2Explorer.csproj >/dev/null && dotnet build -v q stubs/SiteServer/SiteServer.csproj >/dev/null || exit 1
cd src/bin/Debug/net48 || exit 1
cp ../../../../stubs/SiteServer/site-data.xml .
mono ../../../../stubs/SiteServer/bin/Debug/net48/SiteServer.exe "$port" site-data.xml &
site=$!
trap 'kill $site' EXIT
sqlite3 E2ExplorerDB.mdb "DELETE FROM Configuration WHERE UserId=0 AND Name='Proxy';
  INSERT INTO Configuration (UserId, Name, TextValue) VALUES (0, 'Proxy', 'http://127.0.0.1:$port/');"
ODBCSYSINI="$(cd ../../../../stubs/odbc && pwd)" MONO_IOMAP=all http_proxy="http://127.0.0.1:$port/" mono E2Explorer.exe
