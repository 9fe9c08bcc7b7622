/* Stand-in for dwmapi.dll, the Windows desktop compositor's API: the three functions that
   BatteryGadget imports. Composition is reported off, as on a desktop without the compositor,
   so the callers skip the other two. Built as libdwmapi.so beside BatteryGadget.exe. */
#include <stdint.h>

int DwmIsCompositionEnabled(int32_t *enabled)
{
    *enabled = 0;
    return 0;
}

int DwmSetWindowAttribute(void *hwnd, uint32_t attr, const void *attrValue, int32_t attrSize)
{
    return 0;
}

int DwmExtendFrameIntoClientArea(void *hwnd, const void *margins)
{
    return 0;
}
