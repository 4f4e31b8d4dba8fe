#!/usr/bin/env bash
# Builds PelneFen with its native engine, Mu, the tests and the native stand-ins of stubs/.
set -e
cd "$(dirname "$0")"
mkdir -p stubs/build
cc -shared -fPIC -o stubs/build/libuser32.so stubs/user32.c
dotnet build tests/Mu.Tests.csproj -nologo -v q -clp:ErrorsOnly
dotnet build stubs/installer/Installer.csproj -nologo -v q -clp:ErrorsOnly
