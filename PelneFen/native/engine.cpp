// PelneFen's native data-acquisition engine: keeps the options Daq sets, watches for the
// simulator, and exports its telemetry files (.ibt) to CSV or MoTeC i2 logged data (.ld).
#include <charconv>
#include <chrono>
#include <condition_variable>
#include <cstdint>
#include <cstring>
#include <ctime>
#include <filesystem>
#include <fstream>
#include <map>
#include <mutex>
#include <stdexcept>
#include <string>
#include <thread>
#include <vector>

#include "irsdk_defines.h"

#ifdef _WIN32
#define EXPORT extern "C" __declspec(dllexport)
#else
#define EXPORT extern "C" __attribute__((visibility("default")))
#endif

namespace fs = std::filesystem;
typedef void (*EventFn)(const char* event, const char16_t* data);
struct DaqApi;

// The base of an event callback; the engine holds it until UnplugCallback().
struct DaqCallback {
    DaqApi* owner = nullptr;
    virtual void call(const char* event, const char16_t* data) = 0;
    virtual ~DaqCallback() {}
};

// An event callback that calls a function of the managed side.
struct ManagedCallback : DaqCallback {
    EventFn fn;
    explicit ManagedCallback(EventFn f) : fn(f) {}
    void call(const char* event, const char16_t* data) override { fn(event, data); }
};

static std::string utf8(const char16_t* s)
{
    std::string out;
    for (; s && *s; ++s) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80) out += char(c);
        else if (c < 0x800) { out += char(0xC0 | c >> 6); out += char(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { out += char(0xE0 | c >> 12); out += char(0x80 | (c >> 6 & 0x3F)); out += char(0x80 | (c & 0x3F)); }
        else { out += char(0xF0 | c >> 18); out += char(0x80 | (c >> 12 & 0x3F)); out += char(0x80 | (c >> 6 & 0x3F)); out += char(0x80 | (c & 0x3F)); }
    }
    return out;
}

static std::u16string utf16(const std::string& s)
{
    std::u16string out;
    for (size_t i = 0; i < s.size();) {
        unsigned char b = s[i];
        int n = b < 0x80 ? 0 : b < 0xE0 ? 1 : b < 0xF0 ? 2 : 3;
        uint32_t c = n == 0 ? b : b & (0x3F >> n);
        for (int k = 1; k <= n && i + k < s.size(); ++k) c = c << 6 | (s[i + k] & 0x3F);
        i += n + 1;
        if (c >= 0x10000) { c -= 0x10000; out += char16_t(0xD800 + (c >> 10)); out += char16_t(0xDC00 + (c & 0x3FF)); }
        else out += char16_t(c);
    }
    return out;
}

// ---- The telemetry file ----------------------------------------------------------------

struct Var {
    int type, offset, count;
    std::string name, unit;
};

struct Ibt {
    std::vector<char> bytes;
    int tickRate = 60, bufLen = 0, bufOffset = 0, records = 0;
    std::vector<Var> vars;
    std::string info;

    template <typename T> T at(size_t pos) const
    {
        if (pos + sizeof(T) > bytes.size()) throw std::runtime_error("the file is cut short");
        T v;
        memcpy(&v, bytes.data() + pos, sizeof(T));
        return v;
    }

    std::string text(size_t pos, size_t len) const
    {
        if (pos + len > bytes.size()) throw std::runtime_error("the file is cut short");
        std::string s(bytes.data() + pos, len);
        return s.substr(0, s.find('\0'));
    }

    explicit Ibt(const fs::path& path)
    {
        std::ifstream in(path, std::ios::binary);
        if (!in) throw std::runtime_error("it cannot be opened");
        bytes.assign(std::istreambuf_iterator<char>(in), {});
        if (bytes.size() < 144) throw std::runtime_error("it is not a telemetry file");
        tickRate = at<int32_t>(8);
        int infoLen = at<int32_t>(16), infoOffset = at<int32_t>(20), numVars = at<int32_t>(24), varOffset = at<int32_t>(28);
        bufLen = at<int32_t>(36);
        bufOffset = at<int32_t>(52);
        int recordCount = at<int32_t>(140);
        if (numVars <= 0 || bufLen <= 0 || bufOffset <= 0 || size_t(bufOffset) > bytes.size() || tickRate <= 0)
            throw std::runtime_error("it is not a telemetry file");
        for (int i = 0; i < numVars; ++i) {
            size_t p = size_t(varOffset) + size_t(i) * 144;
            Var v{at<int32_t>(p), at<int32_t>(p + 4), at<int32_t>(p + 8), text(p + 16, 32), text(p + 112, 32)};
            if (v.type < 0 || v.type > 5 || v.count < 1 || v.offset < 0 || v.offset + v.count * size(v) > bufLen)
                throw std::runtime_error("its variable " + v.name + " is out of the sample");
            vars.push_back(v);
        }
        info = text(infoOffset, infoLen);
        records = int((bytes.size() - bufOffset) / bufLen);
        if (recordCount > 0 && recordCount < records) records = recordCount;
    }

    static int size(const Var& v) { return v.type == 5 ? 8 : v.type >= 2 ? 4 : 1; }

    const Var* find(const std::string& name) const
    {
        for (auto& v : vars)
            if (v.name == name) return &v;
        return nullptr;
    }

    double value(int record, const Var& v, int index = 0) const
    {
        size_t p = size_t(bufOffset) + size_t(record) * bufLen + v.offset + index * size(v);
        switch (v.type) {
        case 0: return at<int8_t>(p);
        case 1: return at<uint8_t>(p);
        case 2: return at<int32_t>(p);
        case 3: return at<uint32_t>(p);
        case 4: return at<float>(p);
        default: return at<double>(p);
        }
    }

    // The value of the first "key: value" line at or after from, where the line's key is key.
    std::string yaml(const std::string& key, size_t from = 0, size_t* where = nullptr) const
    {
        for (size_t p = info.find(key + ":", from); p != std::string::npos; p = info.find(key + ":", p + 1)) {
            size_t bol = info.rfind('\n', p);
            bol = bol == std::string::npos ? 0 : bol + 1;
            if (info.find_first_not_of(" -", bol) != p) continue;
            size_t eol = info.find('\n', p);
            std::string val = info.substr(p + key.size() + 1, eol == std::string::npos ? std::string::npos : eol - p - key.size() - 1);
            val.erase(0, val.find_first_not_of(' '));
            val.erase(val.find_last_not_of(" \r") + 1);
            if (where) *where = p;
            return val;
        }
        return "";
    }

    // The user's own entry in DriverInfo's Drivers list.
    std::string driver(const std::string& key) const
    {
        size_t p = info.find("DriverInfo:");
        if (p == std::string::npos) return "";
        std::string idx = yaml("DriverCarIdx", p);
        for (std::string car = yaml("CarIdx", p, &p); !car.empty(); car = yaml("CarIdx", p + 1, &p))
            if (car == idx) return yaml(key, p);
        return "";
    }

    // The laps completed: the samples at which the Lap channel moves on.
    std::vector<int> lapStarts() const
    {
        std::vector<int> starts;
        const Var* lap = find("Lap");
        if (!lap) return starts;
        for (int r = 1; r < records; ++r)
            if (value(r, *lap) > value(r - 1, *lap)) starts.push_back(r);
        return starts;
    }

    double time(int record) const
    {
        const Var* t = find("SessionTime");
        return t ? value(record, *t) : double(record) / tickRate;
    }
};

// ---- Export ------------------------------------------------------------------------------

struct Conversion { const char *from, *to; double mul, add; };
static const Conversion English[] = {
    {"m/s", "mph", 2.2369362920544, 0}, {"km/h", "mph", 0.621371192237, 0}, {"m", "ft", 3.28083989501, 0},
    {"C", "F", 1.8, 32}, {"kPa", "psi", 0.145037737730, 0}, {"l", "gal", 0.264172052358, 0}, {"kg", "lb", 2.20462262185, 0},
};

struct Column {
    const Var* var;
    int index;
    std::string name, unit;
    const Conversion* conv;
    double get(const Ibt& ibt, int r) const
    {
        double v = ibt.value(r, *var, index);
        return conv ? v * conv->mul + conv->add : v;
    }
};

static std::vector<Column> columns(const Ibt& ibt, bool english)
{
    std::vector<Column> cols;
    for (auto& v : ibt.vars) {
        const Conversion* conv = nullptr;
        for (auto& c : English)
            if (english && v.unit == c.from) conv = &c;
        for (int i = 0; i < v.count; ++i)
            cols.push_back({&v, i, v.count > 1 ? v.name + "_" + std::to_string(i) : v.name, conv ? conv->to : v.unit, conv});
    }
    return cols;
}

static void writeCsv(const Ibt& ibt, const fs::path& out, bool english)
{
    auto cols = columns(ibt, english);
    std::ofstream f(out, std::ios::binary);
    for (int row = -2; row < ibt.records; ++row) {
        std::string line;
        for (size_t c = 0; c < cols.size(); ++c) {
            if (c) line += ',';
            if (row < 0) { line += row == -2 ? cols[c].name : cols[c].unit; continue; }
            char buf[32];
            double v = cols[c].get(ibt, row);
            auto res = cols[c].var->type == 5 ? std::to_chars(buf, buf + 32, v) : std::to_chars(buf, buf + 32, float(v));
            line.append(buf, res.ptr);
        }
        f << line << "\r\n";
    }
    if (!f) throw std::runtime_error("it cannot be written to " + out.string());
}

static void save(const fs::path& out, const char* data, size_t size)
{
    std::ofstream f(out, std::ios::binary);
    f.write(data, size);
    if (!f) throw std::runtime_error("it cannot be written to " + out.string());
}

template <typename T> static void put(std::vector<char>& b, size_t pos, T v) { memcpy(b.data() + pos, &v, sizeof(T)); }
static void putText(std::vector<char>& b, size_t pos, const std::string& s, size_t len) { memcpy(b.data() + pos, s.data(), std::min(s.size(), len - 1)); }

// MoTeC i2 logged data: a header, a linked list of channel meta records, then each channel's
// samples as 32-bit floats.
static void writeLd(const Ibt& ibt, const fs::path& out, bool english)
{
    auto cols = columns(ibt, english);
    const size_t head = 0x6E2, meta = 124, n = cols.size(), samples = size_t(ibt.records);
    const size_t dataPtr = head + n * meta;
    std::vector<char> b(dataPtr + n * samples * 4);
    put<uint32_t>(b, 0, 0x40);
    put<uint32_t>(b, 8, head);
    put<uint32_t>(b, 12, dataPtr);
    put<uint16_t>(b, 0x40, 1);
    put<uint16_t>(b, 0x42, 0x4240);
    put<uint16_t>(b, 0x44, 0xF);
    put<uint32_t>(b, 0x46, 0x1F44);
    putText(b, 0x4A, "ADL", 8);
    put<uint16_t>(b, 0x52, 420);
    put<uint16_t>(b, 0x54, 0xADB0);
    put<uint32_t>(b, 0x56, n);
    time_t start = time_t(ibt.at<int64_t>(112));
    tm t{};
#ifdef _WIN32
    localtime_s(&t, &start);
#else
    localtime_r(&start, &t);
#endif
    char date[16], clock[16];
    strftime(date, sizeof date, "%d/%m/%Y", &t);
    strftime(clock, sizeof clock, "%H:%M:%S", &t);
    putText(b, 0x5E, date, 16);
    putText(b, 0x7E, clock, 16);
    putText(b, 0x9E, ibt.driver("UserName"), 64);
    putText(b, 0xDE, ibt.driver("CarScreenName"), 64);
    std::string venue = ibt.yaml("TrackDisplayName");
    putText(b, 0x15E, venue.empty() ? ibt.yaml("TrackName") : venue, 64);
    put<uint32_t>(b, 0x5DE, 0xC81A4);
    for (size_t c = 0; c < n; ++c) {
        size_t p = head + c * meta, data = dataPtr + c * samples * 4;
        put<uint32_t>(b, p, c ? p - meta : 0);
        put<uint32_t>(b, p + 4, c + 1 < n ? p + meta : 0);
        put<uint32_t>(b, p + 8, data);
        put<uint32_t>(b, p + 12, samples);
        put<uint16_t>(b, p + 16, 0x2EE1 + c);
        put<uint16_t>(b, p + 18, 7);  // float
        put<uint16_t>(b, p + 20, 4);  // 4 bytes
        put<uint16_t>(b, p + 22, ibt.tickRate);
        put<int16_t>(b, p + 26, 1);   // multiplier
        put<int16_t>(b, p + 28, 1);   // scale
        putText(b, p + 32, cols[c].name, 32);
        putText(b, p + 64, cols[c].name, 8);
        putText(b, p + 72, cols[c].unit, 12);
        for (size_t r = 0; r < samples; ++r) put<float>(b, data + r * 4, float(cols[c].get(ibt, int(r))));
    }
    save(out, b.data(), b.size());
}

// ---- The engine --------------------------------------------------------------------------

struct DaqApi {
    std::mutex m, callbackMutex;
    std::condition_variable cv;
    std::map<std::string, std::string> options;
    std::map<std::string, std::pair<uintmax_t, int>> pending;  // path -> size seen, times unchanged
    DaqCallback* callback = nullptr;
    std::thread worker;
    bool stop = false, connected = false;

    void emit(const char* event, const std::string& data)
    {
        std::lock_guard<std::mutex> l(callbackMutex);
        if (callback) callback->call(event, utf16(data).c_str());
    }
    void log(const std::string& s) { emit("log", s); }

    std::string option(const std::string& name)
    {
        std::lock_guard<std::mutex> l(m);
        auto i = options.find(name);
        return i == options.end() ? "" : i->second;
    }
    bool flag(const std::string& name) { return option(name) == "True"; }

    fs::path exportPath(const fs::path& ibt)
    {
        std::string ext = option("Exporter") == "Csv" ? ".csv" : option("Exporter") == "Motec" ? ".ld" : "";
        return ext.empty() ? fs::path() : fs::path(option("ExportDirectory")) / (ibt.stem().string() + ext);
    }

    bool needsWork(const fs::path& ibt)
    {
        std::string stem = ibt.stem().string();
        if (stem.size() > 8 && stem.compare(stem.size() - 8, 8, "_fastest") == 0) return false;  // a lap extracted here
        fs::path out = exportPath(ibt);
        return (!out.empty() && !fs::exists(out)) || (flag("ExtractFastLap") && !fs::exists(fastLapPath(ibt)));
    }

    fs::path fastLapPath(const fs::path& ibt) { return fs::path(option("ExportDirectory")) / (ibt.stem().string() + "_fastest.ibt"); }

    void remove(const fs::path& path)
    {
        std::error_code ec;
        if (fs::remove(path, ec)) log("Removed " + path.string());
        else log("Could not remove " + path.string() + ": " + ec.message());
    }

    void handle(const fs::path& path)
    {
        std::string name = path.filename().string(), removal = option("RemoveImportTelemetry");
        try {
            Ibt ibt(path);
            int laps = int(ibt.lapStarts().size()), threshold = atoi(option("ExportLapThreshold").c_str());
            if (laps < threshold) {
                log("Skipped " + name + ": " + std::to_string(laps) + " laps, under the threshold of " + std::to_string(threshold));
                if (removal == "Under Threshold" || removal == "Always") remove(path);
                return;
            }
            fs::create_directories(option("ExportDirectory"));
            fs::path out = exportPath(path);
            if (!out.empty() && !fs::exists(out)) {
                bool english = option("Units") == "English";
                if (out.extension() == ".csv") writeCsv(ibt, out, english);
                else writeLd(ibt, out, english);
                log("Exported " + name + " to " + out.string());
                emit("export", out.string());
            }
            if (flag("ExtractFastLap") && !fs::exists(fastLapPath(path))) extractFastLap(ibt, path);
            if (flag("SaveSetup")) saveSetup(ibt, path);
            if (removal == "Always") remove(path);
        } catch (const std::exception& e) {
            log("Failed to export " + name + ": " + e.what());
        }
    }

    // The fastest lap that the car drove from line to line, as a telemetry file of its own.
    void extractFastLap(const Ibt& ibt, const fs::path& path)
    {
        auto starts = ibt.lapStarts();
        if (starts.size() < 2) { log("No completed lap to extract from " + path.filename().string()); return; }
        size_t best = 0;
        for (size_t k = 1; k + 1 < starts.size(); ++k)
            if (ibt.time(starts[k + 1]) - ibt.time(starts[k]) < ibt.time(starts[best + 1]) - ibt.time(starts[best])) best = k;
        int a = starts[best], b = starts[best + 1];
        std::vector<char> out(ibt.bytes.begin(), ibt.bytes.begin() + ibt.bufOffset);
        out.insert(out.end(), ibt.bytes.begin() + ibt.bufOffset + size_t(a) * ibt.bufLen, ibt.bytes.begin() + ibt.bufOffset + size_t(b) * ibt.bufLen);
        put<double>(out, 120, ibt.time(a));
        put<double>(out, 128, ibt.time(b - 1));
        put<int32_t>(out, 136, 1);
        put<int32_t>(out, 140, b - a);
        fs::path dest = fastLapPath(path);
        save(dest, out.data(), out.size());
        char secs[32];
        *std::to_chars(secs, secs + 31, ibt.time(b) - ibt.time(a), std::chars_format::fixed, 3).ptr = 0;
        log("Extracted the fastest lap (" + std::string(secs) + " s) of " + path.filename().string() + " to " + dest.string());
    }

    // The CarSetup section of the session info, beside the export.
    void saveSetup(const Ibt& ibt, const fs::path& path)
    {
        size_t p = ibt.info.find("\nCarSetup:");
        if (p == std::string::npos) { log("No setup in " + path.filename().string()); return; }
        size_t e = p + 1;
        while ((e = ibt.info.find('\n', e + 1)) != std::string::npos && e + 1 < ibt.info.size() && isspace((unsigned char)ibt.info[e + 1])) {}
        fs::path dest = fs::path(option("ExportDirectory")) / (path.stem().string() + "_setup.yaml");
        std::string setup = ibt.info.substr(p + 1, e == std::string::npos ? std::string::npos : e - p);
        save(dest, setup.data(), setup.size());
        log("Saved the setup of " + path.filename().string() + " to " + dest.string());
    }

    void scan()
    {
        fs::path dir = option("ImportDirectory");
        std::error_code ec;
        std::vector<fs::path> files;
        for (auto& e : fs::directory_iterator(dir, ec))
            if (e.path().extension() == ".ibt") files.push_back(e.path());
        if (ec) { log("Cannot scan " + dir.string() + ": " + ec.message()); return; }
        log("Scanning " + dir.string());
        for (auto& f : files) {
            bool writing;
            {
                std::lock_guard<std::mutex> l(m);
                writing = pending.count(f.string()) > 0;
            }
            if (!writing && needsWork(f)) handle(f);
        }
    }

    // A new file is handled once the simulator has stopped writing it.
    void checkPending()
    {
        std::vector<std::string> ready;
        {
            std::lock_guard<std::mutex> l(m);
            for (auto i = pending.begin(); i != pending.end();) {
                std::error_code ec;
                uintmax_t size = fs::file_size(i->first, ec);
                if (ec) { i = pending.erase(i); continue; }
                i->second.second = size == i->second.first ? i->second.second + 1 : 0;
                i->second.first = size;
                if (i->second.second >= 2) { ready.push_back(i->first); i = pending.erase(i); }
                else ++i;
            }
        }
        for (auto& f : ready)
            if (needsWork(f)) handle(f);
    }

    void watchSimulator()
    {
        bool now = irsdk_startup() && irsdk_isConnected();
        if (now == connected) return;
        connected = now;
        emit("connect", now ? "True" : "False");
        log(now ? "Simulator connected" : "Simulator disconnected");
        if (now && flag("AutoEnableTelemetry")) {
            irsdk_broadcastMsg(irsdk_BroadcastTelemCommand, irsdk_TelemCommand_Start, 0, 0);
            log("Telemetry enabled");
        }
    }

    void run()
    {
        std::unique_lock<std::mutex> l(m);
        while (!stop) {
            l.unlock();
            watchSimulator();
            if (option("ScanImportDirectory") == "True") {
                { std::lock_guard<std::mutex> g(m); options["ScanImportDirectory"] = "False"; }
                scan();
            }
            checkPending();
            l.lock();
            cv.wait_for(l, std::chrono::milliseconds(500), [this] { return stop || options["ScanImportDirectory"] == "True"; });
        }
    }
};

EXPORT ManagedCallback* NewCallback(EventFn fn) { return new ManagedCallback(fn); }

EXPORT DaqApi* CreateDaq(DaqCallback* callback)
{
    DaqApi* daq = new DaqApi();
    daq->callback = callback;
    if (callback) callback->owner = daq;
    return daq;
}

EXPORT void UnplugCallback(DaqCallback* callback)
{
    if (!callback || !callback->owner) return;
    std::lock_guard<std::mutex> l(callback->owner->callbackMutex);
    callback->owner->callback = nullptr;
    callback->owner = nullptr;
}

EXPORT void DeleteCallback(ManagedCallback* callback) { delete callback; }

EXPORT void ReleaseDaq(DaqApi* daq)
{
    if (!daq) return;
    {
        std::lock_guard<std::mutex> l(daq->m);
        daq->stop = true;
    }
    daq->cv.notify_all();
    if (daq->worker.joinable()) daq->worker.join();
    UnplugCallback(daq->callback);
    delete daq;
}

EXPORT void SetOption(DaqApi* daq, const char16_t* name, const char16_t* value)
{
    {
        std::lock_guard<std::mutex> l(daq->m);
        daq->options[utf8(name)] = utf8(value);
    }
    daq->cv.notify_all();
}

EXPORT void Run(DaqApi* daq)
{
    if (!daq->worker.joinable()) daq->worker = std::thread([daq] { daq->run(); });
}

EXPORT void NewTelemetryFileEvent(DaqApi* daq, const char16_t* path)
{
    std::lock_guard<std::mutex> l(daq->m);
    daq->pending[utf8(path)] = {uintmax_t(-1), 0};
}
