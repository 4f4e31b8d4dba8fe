/* Stand-in for Windows' user32.dll, built into stubs/build/libuser32.so, where the start command
   lets Mono find it: keybd_event, with which SettingsForm.OnShown scrolls the settings grid to its
   start, sends no key on this machine. */
void keybd_event(unsigned char vk, unsigned char scan, unsigned int flags, void *extra)
{
    (void)vk; (void)scan; (void)flags; (void)extra;
}
