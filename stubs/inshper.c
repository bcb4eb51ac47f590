/*
 * Stand-in for inshper.dll, the native installer that registers the IA kernel driver with the
 * operating system. A kernel driver cannot be installed on these machines, so InstallSysDriver
 * and RemoveSysDriver do nothing: IA.exe itself writes and deletes the service key around the
 * calls. Built as libinshper.so beside IA.exe, where Mono's DllImport("inshper.dll") finds it.
 */

void InstallSysDriver(void)
{
}

void RemoveSysDriver(void)
{
}
