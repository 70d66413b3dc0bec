#!/usr/bin/env bash
# Sets up the database, builds the server, the SMTP stand-in and the tests, and runs the tests.
set -eu
cd "$(dirname "$0")/.."
bash scripts/setup-db.sh
dotnet test tests/ServerApps.Tests
