/* Stand-in for the native WindowMinimizer plug-in, which hides the launcher's window on macOS.
   There is no window here: it tells on standard output that the window was hidden. */
#include <stdio.h>

void HideMacOsWindow(void)
{
    printf("WindowMinimizer: window hidden\n");
    fflush(stdout);
}
