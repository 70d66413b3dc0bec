#!/usr/bin/env bash
# Installs MariaDB where it is missing, starts it, lets root@localhost in over TCP
# with the empty password of DBLayer's connection string, and loads the schema.
set -eu
cd "$(dirname "$0")/.."
if ! dpkg -s mariadb-server >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
  service mariadb start
fi
mariadb -e "ALTER USER root@localhost IDENTIFIED VIA unix_socket OR mysql_native_password USING PASSWORD('')"
mariadb < src/letschatdb.sql
