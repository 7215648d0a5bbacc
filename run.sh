#!/bin/bash
# Builds the site, loads the database and serves the site on 127.0.0.1:8080; "./run.sh test" runs the tests against it, then stops it.
set -e
cd "$(dirname "$0")"
for p in dblib mainlib stubs; do dotnet build -v q $p; done
service postgresql start
su postgres -c psql <<SQL
DROP DATABASE IF EXISTS pos;
DROP ROLE IF EXISTS pos;
CREATE ROLE pos LOGIN PASSWORD 'pos';
CREATE DATABASE pos OWNER pos;
SQL
cat src/App_Data/schema.sql tests/data.sql | PGPASSWORD=pos psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U pos pos
cat > /tmp/olap-nginx.conf <<CONF
daemon off; pid /tmp/olap-nginx.pid; error_log stderr;
events {}
http { access_log off; server { listen 127.0.0.1:8080; root $PWD/src; location / {
  fastcgi_pass 127.0.0.1:9000; include /etc/nginx/fastcgi_params;
  fastcgi_param PATH_INFO ""; fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name; } } }
CONF
trap 'kill $(jobs -p)' EXIT
fastcgi-mono-server4 /applications=/:$PWD/src /socket=tcp:127.0.0.1:9000 &
nginx -c /tmp/olap-nginx.conf &
if [ "$1" = test ]; then dotnet test tests; else wait; fi
