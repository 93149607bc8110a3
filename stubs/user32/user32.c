/* Stand-in for Windows' user32.dll under Mono, where the program's App.config maps user32.dll here
   (dllmap, read by Mono only). X11 text boxes have no cue banner, so SendMessage takes the message
   and answers 0, as Windows does for a message a control ignores. */
long SendMessage(void *hwnd, int msg, int wparam, const void *lparam)
{
    (void)hwnd; (void)msg; (void)wparam; (void)lparam;
    return 0;
}
