// Stand-in for the simulator SDK's header: only what the engine calls. The simulator's shared
// memory and window messages are Windows-only; irsdk_stub.cpp replaces them on this machine.
#pragma once

enum irsdk_StatusField { irsdk_stConnected = 1 };
enum irsdk_BroadcastMsg { irsdk_BroadcastTelemCommand = 10 };
enum irsdk_TelemCommandMode { irsdk_TelemCommand_Stop = 0, irsdk_TelemCommand_Start, irsdk_TelemCommand_Restart };

bool irsdk_startup();
bool irsdk_isConnected();
void irsdk_broadcastMsg(irsdk_BroadcastMsg msg, int var1, int var2, int var3);
