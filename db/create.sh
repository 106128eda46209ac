#!/usr/bin/env bash
# Creates the module's databases on the local MariaDB server (root through the local socket) and loads them:
#   ${GPD_DB_PREFIX}vectondb  connection codes VECTONDB and VOISDW: db/*.sql in name order
#   ${GPD_DB_PREFIX}vois      connection code VOIS: the VOIS stand-in, stubs/vois/*.sql
# and the user gpd/gpd that the settings sign in with. Existing databases of these names are dropped.
set -euo pipefail
cd "$(dirname "$0")/.."
P="${GPD_DB_PREFIX:-}"
SQL="mysql -uroot --default-character-set=utf8mb4"
$SQL <<SQL
DROP DATABASE IF EXISTS \`${P}vectondb\`;
DROP DATABASE IF EXISTS \`${P}vois\`;
CREATE DATABASE \`${P}vectondb\` CHARACTER SET utf8mb4 COLLATE utf8mb4_czech_ci;
CREATE DATABASE \`${P}vois\` CHARACTER SET utf8mb4 COLLATE utf8mb4_czech_ci;
CREATE USER IF NOT EXISTS 'gpd'@'localhost' IDENTIFIED BY 'gpd';
GRANT ALL ON *.* TO 'gpd'@'localhost';
SQL
for f in db/*.sql; do $SQL "${P}vectondb" < "$f"; done
if ls stubs/vois/*.sql >/dev/null 2>&1; then
  for f in stubs/vois/*.sql; do $SQL "${P}vois" < "$f"; done
fi
echo "created ${P}vectondb and ${P}vois"
