/* Stand-in for the Windows user32.dll, which Mono cannot load here. It holds only the four
   functions the launcher imports; each does nothing and reports success, since DPI awareness and
   dragging a borderless window by its title strip are the Windows window manager's work, and an
   icon handle under Mono is libgdiplus' image, not one that user32 made.
   Built with: gcc -shared -fPIC -o stubs/libuser32.so stubs/user32.c */

int SetProcessDPIAware(void) { return 1; }

int ReleaseCapture(void) { return 1; }

void *SendMessage(void *hWnd, int msg, void *wParam, void *lParam) { return 0; }

int DestroyIcon(void *hIcon) { return 1; }
