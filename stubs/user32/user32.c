/*
 * Stand-in for Windows user32 under Mono, built into libuser32.so beside the exe.
 * Mono has no cross-process window messages, so only a stable message id is produced;
 * the window calls report success and do nothing. On Windows the real user32 is used.
 */
#include <stdint.h>

/* A stable id in 0xC000..0xFFFF for the message name (FNV-1a of its UTF-16 text). */
unsigned int RegisterWindowMessage(const uint16_t *name)
{
    uint32_t hash = 2166136261u;
    for (; name && *name; name++) {
        hash = (hash ^ *name) * 16777619u;
    }
    return 0xC000u + hash % 0x4000u;
}

int PostMessage(void *hwnd, unsigned int msg, intptr_t wparam, intptr_t lparam)
{
    return 1;
}

int ShowWindow(void *hwnd, int cmd)
{
    return 1;
}

int SetForegroundWindow(void *hwnd)
{
    return 1;
}
