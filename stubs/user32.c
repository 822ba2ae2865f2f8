/*
 * Stand-in for the USER32.DLL calls of the upgrade dialog: libUSER32.DLL.so. There are no
 * native windows to walk, so FindWindowEx finds none and no window is brought forward.
 */
void *FindWindowEx(void *parent, void *childAfter, const char *className, const char *windowName)
{
    return 0;
}

int GetWindowThreadProcessId(void *window, int *processId)
{
    *processId = 0;
    return 0;
}

int SetForegroundWindow(void *window)
{
    return 0;
}
