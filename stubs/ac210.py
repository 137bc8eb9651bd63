#!/usr/bin/env python3
"""Stand-in for the AC210 propeller pitch controller (a device these machines lack).

It holds the runs of a CSV file in its flash, encoded in the controller's log format, and answers
ATI, ATXHIST=0 and ATXLOG=<first>,<last> over a pseudo-terminal (--tty PATH, the serial link) and/or
a TCP listener on 127.0.0.1 (--tcp PORT, the network link), as the project's shared design.md lays out.
"""
import argparse, base64, calendar, csv, os, socket, struct, threading, time, tty

FLASH_PAGES = 16320
ESCAPE1, ESCAPE2, ESCAPE3, CHECKPOINT_START, FLASH_EOF = 254, 123, 125, 1, 255
TICKS_PER_SEC = 50      # ticks_per_log 1: one tick = 2 hundredths of a second
# M8 record: name, struct format, in record order (32 bytes little endian)
M8_FIELDS = [("log_ticks", "I"), ("actualspeed", "H"), ("setspeed", "H"), ("current", "H"),
             ("sys_state", "H"), ("op_mode", "B"), ("manual_keys", "B"), ("xoar_status", "B"),
             ("control", "B"), ("pwm_val", "B"), ("throttle", "B"), ("voltage", "B"),
             ("bl_dac0_v", "B"), ("bl_angle", "h"), ("bl_voltage", "B"), ("bl_temperature", "B"),
             ("bl_line_err_code", "B"), ("bl_enc_rpm", "B"), ("deadband", "B"),
             ("ac_temperature", "B"), ("bl_command", "B"), ("bl_speed", "B"), ("bl_flags", "B"),
             ("rc_s_mode", "B")]
M8_FORMAT = "<" + "".join(f for _, f in M8_FIELDS)
OPEN_CIRCUIT_BIT, OVER_CURRENT_BIT = 0x100, 0x200


def m8_record(row, secs):
    values = []
    for name, _ in M8_FIELDS:
        text = row.get(name) or ""
        if name == "log_ticks":
            values.append(1 + round(secs * TICKS_PER_SEC))
        elif name in ("bl_command", "bl_speed"):
            values.append(ord(text) if text else 0)
        else:
            values.append(int(text or 0))
    return struct.pack(M8_FORMAT, *values)


def encode_run(run, records):
    """The run as the controller logs it: the run start escape, then the changed bytes of each record."""
    first = records[0]
    out = bytearray([ESCAPE1, ESCAPE2, CHECKPOINT_START]) + struct.pack("<HBB", run, 1, 0) + first
    out.append(ESCAPE3)
    last = first
    for m8 in records[1:]:
        changed = [i for i in range(32) if m8[i] != last[i]]
        for i in changed:
            out += bytes([(i + 1) | (0x80 if i == changed[-1] else 0), m8[i]])
        last = m8
    return bytes(out)


def times_on(values, bit):
    count, was_on = 0, False
    for value in values:
        on = (value & bit) != 0
        count += on and not was_on
        was_on = on
    return count


def load_runs(path):
    rows_by_run = {}
    with open(path, newline="") as f:
        for row in csv.DictReader(f):
            rows_by_run.setdefault(int(row["run"]), []).append(row)
    runs = {}
    for run, rows in sorted(rows_by_run.items()):
        secs = [float(r["secs"]) for r in rows]
        start = calendar.timegm(time.strptime(rows[0]["start"], "%Y-%m-%d %H:%M")) - calendar.timegm((2000, 1, 1, 0, 0, 0))
        # time during which a value held above 0, sample to sample
        def held(name):
            return round(sum(b - a for a, b, r in zip(secs, secs[1:], rows) if int(r.get(name) or 0) > 0))
        sys_states = [int(r.get("sys_state") or 0) for r in rows]
        log = encode_run(run, [m8_record(r, s) for s, r in zip(secs, rows)])
        runs[run] = {"log": log, "hist": [run, start, round(secs[-1]), held("actualspeed"), held("pwm_val"), len(log),
                                          times_on(sys_states, OVER_CURRENT_BIT), times_on(sys_states, OPEN_CIRCUIT_BIT), 0, 0]}
    return runs


class Controller:
    def __init__(self, runs, version, takeoff):
        self.runs, self.version = runs, version
        self.params = bytes(6) + struct.pack("<H", takeoff)

    def answer(self, line):
        """The lines the controller sends back for one command."""
        if line == "ATI":
            return ["AC210,%d,%d,%s" % (self.version, FLASH_PAGES, self.params.hex().upper())]
        if line == "ATXHIST=0":
            used = (sum(len(r["log"]) for r in self.runs.values()) + 1023) // 1024
            lines = ["OK", ":D:DiagsU={%d,%d}" % (used, FLASH_PAGES)]
            for run in sorted(self.runs, reverse=True):
                lines.append(":D:DiagsH2={%s}" % ",".join(str(v) for v in self.runs[run]["hist"]))
            return lines + [":A:OK"]
        if line.startswith("ATXLOG="):
            try:
                first, last = (int(v) for v in line[7:].split(","))
            except ValueError:
                return [":A:ERR:Unknown command"]
            for run in range(first, last + 1):
                if run not in self.runs:
                    return ["OK", ":A:ERR:No log for run %d" % run]
            data = b"".join(self.runs[run]["log"] for run in range(first, last + 1)) + bytes([FLASH_EOF])
            lines = [":D:Log=" + base64.b64encode(data[i:i + 48]).decode() for i in range(0, len(data), 48)]
            return ["OK"] + lines + [":A:OK"]
        return [":A:ERR:Unknown command"]

    def serve(self, read, write):
        """Answers each command line that read() brings until it brings nothing."""
        buf = b""
        while True:
            data = read()
            if not data:
                return
            buf += data
            while b"\n" in buf:
                line, buf = buf.split(b"\n", 1)
                line = line.decode("ascii", "replace").strip()
                if line:
                    write("".join(l + "\r\n" for l in self.answer(line)).encode())


def open_tty(path):
    master, slave = os.openpty()
    tty.setraw(slave)       # no echo, no line editing: bytes pass as they are
    if os.path.lexists(path):
        os.remove(path)
    os.symlink(os.ttyname(slave), path)
    return master, slave    # the slave stays open, so the master reads on while the program reopens it


def serve_tty(controller, master):
    def write(data):
        while data:
            data = data[os.write(master, data):]
    controller.serve(lambda: os.read(master, 1024), write)


def open_tcp(port):
    listener = socket.socket()
    listener.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    listener.bind(("127.0.0.1", port))
    listener.listen()
    return listener


def serve_tcp(controller, listener):
    while True:
        conn, _ = listener.accept()
        threading.Thread(target=controller.serve, args=(lambda c=conn: c.recv(1024), conn.sendall), daemon=True).start()


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--tty", help="link a pseudo-terminal at this path (the serial link)")
    parser.add_argument("--tcp", type=int, help="listen on 127.0.0.1 at this port (the network link)")
    parser.add_argument("--version", type=int, default=10150, help="firmware number")
    parser.add_argument("--takeoff", type=int, default=5600, help="take-off RPM (parameter bytes 6-7)")
    parser.add_argument("runs", nargs="?", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "runs.csv"))
    args = parser.parse_args()
    if not args.tty and args.tcp is None:
        parser.error("give --tty PATH, --tcp PORT or both")
    controller = Controller(load_runs(args.runs), args.version, args.takeoff)
    if args.tty:
        master, _ = open_tty(args.tty)
        threading.Thread(target=serve_tty, args=(controller, master), daemon=True).start()
        print("serial link: " + args.tty, flush=True)
    if args.tcp is not None:
        threading.Thread(target=serve_tcp, args=(controller, open_tcp(args.tcp)), daemon=True).start()
        print("network link: 127.0.0.1:%d" % args.tcp, flush=True)
    threading.Event().wait()


if __name__ == "__main__":
    main()
