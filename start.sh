#!/bin/sh
# Starts PostgreSQL, smtp4dev (mail at http://localhost:5000), the Stripe stand-in (stubs/) and the
# app at https://localhost:7188. Ctrl+C stops the app; the helpers stop with it.
set -e
cd "$(dirname "$0")"
scripts/db.sh
export PATH="$PATH:$HOME/.dotnet/tools"
command -v smtp4dev >/dev/null || dotnet tool install -g Rnwood.Smtp4dev --version 3.15.0
dotnet dev-certs https >/dev/null 2>&1 || true
smtp4dev --urls=http://localhost:5000 --smtpport=2525 --imapport=1143 >/tmp/smtp4dev.log 2>&1 &
SMTP=$!
dotnet run --project stubs/StripeStub --urls http://localhost:12111 >/tmp/stripestub.log 2>&1 &
STUB=$!
trap 'kill $SMTP $STUB 2>/dev/null' EXIT INT TERM
dotnet run --project src/PowerCoach/PowerCoach.csproj
