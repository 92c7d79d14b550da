#!/usr/bin/env python3
"""Stand-in for the magnetometer: acts as the device on a pseudo-terminal.

It makes a pty, links its other end at the path given on the command line and runs until
stopped (SIGTERM or Ctrl+C). Written from what MagComm sends and parses: it answers the
single-character commands of PortWriterThread.IssueCmdAsync and sends data lines
"!<raw>@<strength>^<counter>" and replies as MsgProcThread reads them, each ending in "\\r\\n".

    python3 stubs/magdevice.py /tmp/magdev --sn 12345 --fw 1.0 --level 50000
"""
import argparse, os, random, select, signal, sys, time, tty

NANO_TESLA_MULT = 0.00016640756600940464  # nT per raw unit, as in MsgProcThread
RATES = ["100", "50", "20", "200"]        # decimation times in ms, cycled by 'o'


def main():
    ap = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    ap.add_argument("link", help="path at which the device's port is linked")
    ap.add_argument("--sn", default="12345", help="serial number")
    ap.add_argument("--fw", default="1.0", help="firmware version")
    ap.add_argument("--level", type=float, default=50000.0, help="field in nT around which data lie")
    ap.add_argument("--noise", type=float, default=1.0, help="noise in nT")
    args = ap.parse_args()

    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.link):
        os.remove(args.link)
    os.symlink(os.ttyname(slave), args.link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))

    st = dict(rate=0, counter=0, lf=False, rf=False, laser=False, l1=False, l2=False, cell=False)

    os.set_blocking(master, False)

    def send(line):
        try:
            os.write(master, (line + "\r\n").encode("ascii"))
        except BlockingIOError:
            pass  # nobody reads the port: the line is lost, as on a real wire

    def state_digit():
        if not st["laser"]:
            return "0"
        if not (st["l1"] and st["l2"]):
            return "1"
        return str(2 + (1 if st["rf"] else 0) + (2 if st["cell"] else 0))

    def switch(key, value, reply):
        st[key] = value
        if reply:
            send(reply + ("1" if value else "0"))

    commands = {
        "q": lambda: send("#SN" + args.sn),
        "s": lambda: send("#FW" + args.fw),
        "p": lambda: send("#DT" + RATES[st["rate"]]),
        "X": lambda: send("#LF" + ("1" if st["lf"] else "0")),
        "A": lambda: send("#RF" + ("1" if st["rf"] else "0")),
        "r": lambda: send("*" + state_digit()),
        "y": lambda: switch("lf", True, "#LF"), "z": lambda: switch("lf", False, "#LF"),
        "B": lambda: switch("rf", True, "#RF"), "C": lambda: switch("rf", False, "#RF"),
        '"': lambda: switch("laser", True, None), "#": lambda: switch("laser", False, None),
        "/": lambda: switch("l1", True, None), "0": lambda: switch("l1", False, None),
        "1": lambda: switch("l2", True, None), "2": lambda: switch("l2", False, None),
        ",": lambda: switch("cell", True, None), "+": lambda: switch("cell", False, None),
        "^": lambda: st.update(counter=0),
    }

    def cycle():
        st["rate"] = (st["rate"] + 1) % len(RATES)
        send("#DT" + RATES[st["rate"]])
    commands["o"] = cycle

    try:
        due = time.monotonic()
        while True:
            wait = max(0.0, due - time.monotonic())
            if select.select([master], [], [], wait)[0]:
                for ch in os.read(master, 256).decode("ascii", "replace"):
                    commands.get(ch, lambda: None)()
            if time.monotonic() >= due:
                raw = round((args.level + random.uniform(-args.noise, args.noise)) / NANO_TESLA_MULT)
                send("!%d@%d^%d" % (raw, random.randint(0, 255), st["counter"]))
                st["counter"] += 1
                due += int(RATES[st["rate"]]) / 1000.0
    finally:
        if os.path.islink(args.link):
            os.remove(args.link)


if __name__ == "__main__":
    main()
