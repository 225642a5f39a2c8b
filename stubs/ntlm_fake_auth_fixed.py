#!/usr/bin/env python3
# Stands in for squid's NTLM helper /usr/lib/squid/ntlm_fake_auth (squid 5.7, Debian 12), which it runs and
# whose answers it passes on. That helper runs the whole Type 1/2/3 exchange and accepts any password, but it
# writes a Type 2 challenge with a garbage target-name offset and the name where the target-info header
# belongs; this rewrites each challenge ("TT <base64>") into the layout of the NTLM specification: the 48-byte
# header (empty target info), then the target name, with its offset set to 48. Everything else is unchanged.
import base64, struct, subprocess, sys

helper = subprocess.Popen(["/usr/lib/squid/ntlm_fake_auth"] + sys.argv[1:], stdin=subprocess.PIPE,
                          stdout=subprocess.PIPE, universal_newlines=True, bufsize=1)
for line in sys.stdin:
    helper.stdin.write(line)
    helper.stdin.flush()
    answer = helper.stdout.readline()
    if answer.startswith("TT "):
        msg = base64.b64decode(answer[3:].strip())
        name_len = struct.unpack_from("<H", msg, 12)[0]
        name = msg[len(msg) - name_len:]
        fixed = bytearray(msg[:40] + bytes(8) + name)
        struct.pack_into("<I", fixed, 16, 48)
        answer = "TT " + base64.b64encode(bytes(fixed)).decode() + "\n"
    sys.stdout.write(answer)
    sys.stdout.flush()
