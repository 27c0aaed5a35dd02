#!/usr/bin/env bash
# Compila os dois programas e roda todos os testes: sobe os stand-ins de stubs/ (SQL Server e
# web service) nas portas dos testes e um display virtual (Xvfb) para o Windows Forms.
set -eu
cd "$(dirname "$0")"
export SAIDA_WS=$(mktemp -d) MONO_IOMAP=all
python3 stubs/sqlserver_tds.py 14331 sa senha RepliCliWS/tDiagnostico.sql tests/dados.sql & sql=$!
python3 stubs/webservice_soap.py 8091 replicli replicli "$SAIDA_WS" 2>/dev/null & ws=$!
trap 'kill $sql $ws' EXIT
xvfb-run -a dotnet test Sistemas.slnx
