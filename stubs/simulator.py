#!/usr/bin/env python3
"""Stand-in for the racing simulator, which can't be had here: it drives a car around a made-up
track and records the stint as a telemetry file (.ibt, see ../shared/FORMATS.md).

  simulator.py record DIR [--laps N] [--lap-time S ...] [--name NAME]
      writes one stint of N laps (the out lap counted) into DIR and prints its path.
  simulator.py live DIR [--seconds S] [--laps N] [--lap-time S ...]
      runs as the live simulator: shows itself as connected in the shared memory that
      stubs/irsdk/irsdk_stub.cpp maps (IRSDK_MEMMAP_FILE), and records a stint into DIR, in real
      time, from the telemetry start command (IRSDK_BROADCAST_FILE) until the stop command, the
      stint's end or --seconds; then it goes away."""
import argparse, math, os, signal, struct, sys, time

TICK_RATE = 60
TRACK = 1000.0  # metres
SESSION_INFO = """---
WeekendInfo:
 TrackName: standin ring
 TrackDisplayName: Stand-in Ring
 TrackLength: 1.00 km
DriverInfo:
 DriverCarIdx: 1
 Drivers:
 - CarIdx: 0
   UserName: Pace Car
   CarScreenName: Safety Car
 - CarIdx: 1
   UserName: Test Driver
   CarScreenName: Stand-in GT
CarSetup:
 UpdateCount: 1
 Tires:
  LeftFront:
   ColdPressure: 165 kPa
  RightFront:
   ColdPressure: 166 kPa
 Chassis:
  Front:
   BrakeBias: 54.0%
...
"""
# name, type (2 int, 4 float, 5 double), unit
VARS = [("SessionTime", 5, "s"), ("Lap", 2, ""), ("LapDist", 4, "m"), ("Speed", 4, "m/s"),
        ("RPM", 4, "revs/min"), ("Throttle", 4, "%"), ("Brake", 4, "%"), ("Gear", 2, ""),
        ("FuelLevel", 4, "l"), ("LapCurrentLapTime", 4, "s")]
SIZES = {2: 4, 4: 4, 5: 8}
FORMATS = {2: "i", 4: "f", 5: "d"}


def layout():
    offsets, pos = [], 0
    for _, t, _ in VARS:
        offsets.append(pos)
        pos += SIZES[t]
    return offsets, pos


def header(status, info_len, info_offset, buf_len, buf_offset, start, end, laps, records):
    head = struct.pack("<10i2i", 2, status, TICK_RATE, 1, info_len, info_offset, len(VARS), 144, 1, buf_len, 0, 0)
    head += struct.pack("<4i", records, buf_offset, 0, 0) + b"\0" * 48
    return head + struct.pack("<qddii", int(time.time()), start, end, laps, records)


def var_headers():
    out = b""
    for (name, t, unit), off in zip(VARS, layout()[0]):
        out += struct.pack("<iii4x32s64s32s", t, off, 1, name.encode(), name.encode(), unit.encode())
    return out


def samples(lap_times):
    """The car's samples: from the pit exit (70% of a lap) through the laps, past the last line."""
    plan = [(0, lap_times[0], 0.7, 1.0)] + [(k + 1, t, 0.0, 1.0) for k, t in enumerate(lap_times[1:])]
    plan.append((len(lap_times), lap_times[-1], 0.0, 0.1))
    t, fuel = 0.0, 20.0
    for lap, seconds, start, end in plan:
        n = int(round(seconds * (end - start) * TICK_RATE))
        for i in range(n):
            frac = start + (end - start) * i / n
            speed = TRACK / seconds * (1 + 0.25 * math.sin(6 * math.pi * frac))
            fuel -= 0.0005
            yield (t, lap, TRACK * frac, speed, 3000 + 60 * speed, 0.5 + 0.5 * math.cos(6 * math.pi * frac),
                   max(0.0, -math.sin(6 * math.pi * frac)), min(6, 1 + int(speed / 15)), fuel, i / TICK_RATE)
            t += 1.0 / TICK_RATE


class Recorder:
    def __init__(self, path):
        self.path, self.records, self.start, self.end = path, 0, 0.0, 0.0
        self.laps = 0
        info = SESSION_INFO.encode()
        self.info_offset = 144 + 144 * len(VARS)
        self.buf_offset = self.info_offset + len(info)
        self.f = open(path, "wb")
        self.f.write(self.head() + var_headers() + info)

    def head(self):
        return header(1, len(SESSION_INFO), self.info_offset, layout()[1], self.buf_offset,
                      self.start, self.end, self.laps, self.records)

    def add(self, row):
        if self.records == 0:
            self.start = row[0]
        self.end, self.laps = row[0], row[1]
        self.f.write(struct.pack("<" + "".join(FORMATS[t] for _, t, _ in VARS), *row))
        self.records += 1

    def close(self):
        self.f.seek(0)
        self.f.write(self.head())
        self.f.close()
        return self.path


def stint_name(directory, name=None):
    return os.path.join(directory, (name or "standin-gt_standin-ring " + time.strftime("%Y-%m-%d %H-%M-%S")) + ".ibt")


def record(args):
    os.makedirs(args.dir, exist_ok=True)
    rec = Recorder(stint_name(args.dir, args.name))
    for row in samples(lap_times(args)):
        rec.add(row)
    print(rec.close())


def lap_times(args):
    times = args.lap_time or [20.0, 18.5, 19.2, 18.9, 19.6]
    return [times[k % len(times)] for k in range(args.laps)]


def live(args):
    memmap = os.environ.get("IRSDK_MEMMAP_FILE") or "/dev/shm/IRSDKMemMapFileName"
    broadcast = os.environ.get("IRSDK_BROADCAST_FILE") or "/dev/shm/IRSDK_BROADCASTMSG"
    open(broadcast, "w").close()
    if os.path.exists(memmap):  # a new file: a reader may still map the old one
        os.remove(memmap)
    shared = open(memmap, "wb+")

    def status(connected):
        shared.seek(0)
        shared.write(header(1 if connected else 0, 0, 0, layout()[1], 0, 0, 0, 0, 0))
        shared.flush()

    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    status(True)
    print("simulator: running", flush=True)
    rec, rows, seen = None, samples(lap_times(args)), 0
    deadline = time.time() + args.seconds
    try:
        while time.time() < deadline:
            with open(broadcast) as f:
                commands = f.read().splitlines()[seen:]
            seen += len(commands)
            for msg, var1 in (tuple(int(v) for v in c.split()[:2]) for c in commands if c.strip()):
                if msg == 10 and var1 in (1, 2) and rec is None:
                    os.makedirs(args.dir, exist_ok=True)
                    rec = Recorder(stint_name(args.dir))
                    print("simulator: telemetry on, recording " + rec.path, flush=True)
                elif msg == 10 and var1 == 0 and rec:
                    print("simulator: telemetry off, recorded " + rec.close(), flush=True)
                    rec = None
            if rec:
                for _ in range(TICK_RATE // 10):
                    row = next(rows, None)
                    if row is None:
                        print("simulator: stint over, recorded " + rec.close(), flush=True)
                        rec = None
                        break
                    rec.add(row)
                if rec:
                    rec.f.flush()
            time.sleep(0.1)
    finally:
        if rec:
            print("simulator: recorded " + rec.close(), flush=True)
        status(False)
        shared.close()
        os.remove(memmap)
        print("simulator: gone", flush=True)


def main():
    p = argparse.ArgumentParser(description="Stand-in for the racing simulator.")
    p.add_argument("mode", choices=["record", "live"])
    p.add_argument("dir")
    p.add_argument("--laps", type=int, default=3)
    p.add_argument("--lap-time", type=float, nargs="*", help="seconds a lap, in turn")
    p.add_argument("--name", help="the file's name, without .ibt")
    p.add_argument("--seconds", type=float, default=60, help="live: how long the simulator runs")
    args = p.parse_args()
    record(args) if args.mode == "record" else live(args)


if __name__ == "__main__":
    main()
