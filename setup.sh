#!/usr/bin/env bash
# Installs and starts what the program needs on this machine (Debian, as root), then:
#   ./setup.sh test    builds and runs the tests
#   ./setup.sh start   builds and starts the program in out/, where its .xls files land
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD
mailbox=/var/mail/AccrualAccountingReport

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb xauth)
/usr/bin/python3 -c 'import aiosmtpd' 2>/dev/null || need+=(python3-aiosmtpd)
[ -x /usr/lib/postgresql/15/bin/postgres ] || need+=(postgresql-15)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

# PostgreSQL stands in for both SQL Server databases: company and the head office's gwbnbi,
# and a pair of each for the tests.
pg_lsclusters -h | grep -q '^15 *main' || pg_createcluster 15 main
pg_ctlcluster 15 main start >/dev/null 2>&1 || true
until pg_isready -q -h localhost; do sleep 1; done
psql() { runuser -u postgres -- psql -qtAX "$@"; }
[ "$(psql -c "select 1 from pg_roles where rolname = 'report'")" = 1 ] || psql -c "create role report login password 'report'"
for db in company gwbnbi company_test gwbnbi_test; do
  [ "$(psql -c "select 1 from pg_database where datname = '$db'")" = 1 ] || runuser -u postgres -- createdb -O report "$db"
  PGPASSWORD=report PGOPTIONS='-c client_min_messages=warning' command psql -qX -v ON_ERROR_STOP=1 -h localhost -U report -d "$db" -f "src/Sql/${db%_test}.sql"
done

# Debian's aiosmtpd stands in for the mail server mail.example, keeping what it receives in $mailbox.
grep -q ' mail\.example$' /etc/hosts || echo '127.0.0.1 mail.example' >> /etc/hosts
if ! (exec 3<>/dev/tcp/127.0.0.1/25) 2>/dev/null; then
  nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox "$mailbox" >/dev/null 2>&1 &
  until (exec 3<>/dev/tcp/127.0.0.1/25) 2>/dev/null; do sleep 1; done
fi

export MONO_IOMAP=all
case "${1:-}" in
  test) dotnet test tests --blame-hang-timeout 5min ;;
  start)
    dotnet build -v q src
    mkdir -p out && cd out && xvfb-run -a mono "$root/src/bin/Debug/net48/AccrualAccountingReport.exe" ;;
esac
