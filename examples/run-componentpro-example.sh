#!/usr/bin/env bash
# Builds part 001's example, starts a loopback sshd (host keys and config generated in a temporary folder, a
# free port), runs the example against it as the test user sectest (made by .ci/setup) with a remote folder
# the user owns, and stops sshd. Needs root (sshd).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build examples/ComponentProExample/ComponentProExample.csproj -v q -nologo >/dev/null
dir=$(mktemp -d)
remote=$(mktemp -d)
chown sectest "$remote"
trap 'kill $sshd 2>/dev/null; wait $sshd 2>/dev/null; rm -rf "$dir" "$remote"' EXIT
for type in rsa dsa; do ssh-keygen -q -t $type -m PEM -N "" -f "$dir/ssh_host_${type}_key"; done
port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
cat >"$dir/sshd_config" <<CFG
Port $port
ListenAddress 127.0.0.1
PidFile $dir/sshd.pid
HostKey $dir/ssh_host_rsa_key
HostKey $dir/ssh_host_dsa_key
HostKeyAlgorithms +ssh-rsa,ssh-dss
PubkeyAcceptedAlgorithms +ssh-rsa,ssh-dss
KexAlgorithms +diffie-hellman-group14-sha1,diffie-hellman-group1-sha1,diffie-hellman-group-exchange-sha1
PasswordAuthentication yes
UsePAM yes
Subsystem sftp internal-sftp
CFG
mkdir -p /run/sshd
/usr/sbin/sshd -D -e -f "$dir/sshd_config" 2>"$dir/sshd.log" &
sshd=$!
for _ in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.1; done
mono examples/ComponentProExample/bin/Debug/net48/ComponentProExample.exe 127.0.0.1 "$port" "$remote"
