#!/bin/bash
# Starts what the competition service needs on this machine and prepares it (as root; can be run
# again): PostgreSQL with the database of the connection string (Host/App.config) and its tables
# (Database/CompetitionSystem.sql), RabbitMQ with the broker account the code names
# (RabbitMQ/QueueInfrastructure.cs).
set -euo pipefail
cd "$(dirname "$0")"

service postgresql start
until pg_isready -q -h 127.0.0.1; do sleep 1; done
su postgres -c psql <<'EOF'
SELECT 'CREATE ROLE competitionsystem LOGIN PASSWORD ''competitionsystem'''
WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'competitionsystem')\gexec
SELECT 'CREATE DATABASE "GALVATRACompetitionSystem_" OWNER competitionsystem'
WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'GALVATRACompetitionSystem_')\gexec
EOF
PGPASSWORD=competitionsystem PGOPTIONS=--client-min-messages=warning psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U competitionsystem \
    -d GALVATRACompetitionSystem_ -f Database/CompetitionSystem.sql

service rabbitmq-server start
until rabbitmqctl -q await_startup 2>/dev/null; do sleep 1; done
rabbitmqctl -q list_users | grep -q '^<queue-user>' || rabbitmqctl -q add_user '<queue-user>' '<queue-password>'
rabbitmqctl -q set_permissions -p / '<queue-user>' '.*' '.*' '.*'
