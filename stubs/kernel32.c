/* Stand-in for the two kernel32.dll functions that SourceBuilderTool imports, for hosts other
   than Windows. The build compiles it into libkernel32.so beside the program, and the dllmap in
   App.config points kernel32.dll at it. */
#include <stdint.h>

typedef struct {
    uint32_t MaxCharSize;
    uint8_t DefaultChar[2];
    uint8_t LeadByte[12];
    uint16_t UnicodeDefaultChar;
    uint32_t CodePage;
    uint16_t CodePageName[260];
} CPINFOEXW;

/* A process started from a terminal here already writes to its parent's console. */
int AttachConsole(int processId) {
    (void)processId;
    return 1;
}

/* Console text here is UTF-8, whichever code page is asked for. */
int GetCPInfoExW(uint32_t codePage, uint32_t flags, CPINFOEXW *info) {
    static const char name[] = "65001 (UTF-8)";
    (void)codePage;
    (void)flags;
    *info = (CPINFOEXW){ .MaxCharSize = 4, .DefaultChar = { '?' }, .UnicodeDefaultChar = '?', .CodePage = 65001 };
    for (unsigned i = 0; i < sizeof(name); i++)
        info->CodePageName[i] = (uint16_t)name[i];
    return 1;
}
