// Stand-in for the simulator SDK's functions, built into the engine on this machine. The
// simulator's shared memory "Local\IRSDKMemMapFileName" is the file named by IRSDK_MEMMAP_FILE
// (default /dev/shm/IRSDKMemMapFileName), mapped as the real one is; broadcast messages, window
// messages there, are lines "msg var1 var2 var3" appended to IRSDK_BROADCAST_FILE (default
// /dev/shm/IRSDK_BROADCASTMSG). stubs/simulator.py is the simulator on the other side.
#include "irsdk_defines.h"

#include <cstdio>
#include <cstdlib>
#include <fcntl.h>
#include <sys/mman.h>
#include <unistd.h>

static const int* header = nullptr;  // the shared header: ver, status, tickRate, ...

static const char* path(const char* variable, const char* fallback)
{
    const char* p = getenv(variable);
    return p && *p ? p : fallback;
}

bool irsdk_startup()
{
    if (header && (header[1] & irsdk_stConnected)) return true;
    if (header) munmap((void*)header, 112);  // the simulator went away: map its next file anew
    header = nullptr;
    int fd = open(path("IRSDK_MEMMAP_FILE", "/dev/shm/IRSDKMemMapFileName"), O_RDONLY);
    if (fd < 0) return false;
    void* p = mmap(nullptr, 112, PROT_READ, MAP_SHARED, fd, 0);
    close(fd);
    if (p != MAP_FAILED) header = (const int*)p;
    return header != nullptr;
}

bool irsdk_isConnected()
{
    return header && (header[1] & irsdk_stConnected);
}

void irsdk_broadcastMsg(irsdk_BroadcastMsg msg, int var1, int var2, int var3)
{
    if (FILE* f = fopen(path("IRSDK_BROADCAST_FILE", "/dev/shm/IRSDK_BROADCASTMSG"), "a")) {
        fprintf(f, "%d %d %d %d\n", int(msg), var1, var2, var3);
        fclose(f);
    }
}
