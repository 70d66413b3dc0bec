#!/usr/bin/env bash
# Starts the Letschat server, with the SMTP stand-in of stubs/ (port 2525) as its mail server;
# the mails land in the folder LETSCHAT_MAIL_DIR (default: mail/).
set -eu
cd "$(dirname "$0")/.."
bash scripts/setup-db.sh
dotnet build stubs/SmtpStub
dotnet build src
dotnet stubs/SmtpStub/bin/Debug/net10.0/SmtpStub.dll 2525 "${LETSCHAT_MAIL_DIR:-mail}" &
trap "kill $!" EXIT
LETSCHAT_SMTP_HOST=127.0.0.1 LETSCHAT_SMTP_PORT=2525 LETSCHAT_SMTP_SSL=false dotnet src/bin/Debug/net10.0/ServerApps.dll
