/*
 * Stand-in for the capture card's native graph library (..\System32\AVerGraphAPI.dll). There is
 * no device behind it: it keeps the card's inputs and routes and writes each call, with its
 * arguments, as one line to a log. Settings, from the environment, read when used:
 *   AVERGRAPH_INPUTS       the card's inputs as crossbar connector types, comma separated
 *                          (default 1,2,3: a tuner, a composite and an S-Video input)
 *   AVERGRAPH_DEVPATH      the device path (AVerGetDevPath)
 *   AVERGRAPH_NAME         the friendly name (AVerGetFriendlyName, and the colour stand-in's)
 *   AVERGRAPH_BUILD_ERROR  the code BuildATVGraph answers, e.g. -103 (default 0, a graph)
 *   AVERGRAPH_RUN_ERROR    the code AVerGraph_Run answers, e.g. -1 (default 0)
 *   AVERGRAPH_WINDOW       the media center window's size, WIDTHxHEIGHT (default 1920x1080)
 *   AVERGRAPH_LOG          the file the calls are appended to (default standard error)
 * DeliverHookMessage is its own: it hands the user's key or click to an armed hook.
 */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "settings.h"

#define E_POINTER ((int)0x80004003)
#define E_INVALIDARG ((int)0x80070057)
#define MAX_INPUTS 16
#define OUTPUT_PINS 2

typedef void (*hook_proc)(int32_t code, uintptr_t wparam, void *lparam);

/* The hook data that lparam points at, laid out as Windows' low-level hook structures. */
typedef struct { uint32_t vkCode, scanCode, flags, time; uintptr_t extra; } keyboard_data;
typedef struct { int32_t x, y; uint32_t mouseData, flags, time; uintptr_t extra; } mouse_data;

typedef struct {
    int id, count;
    int64_t types[MAX_INPUTS], route[OUTPUT_PINS];
    uint16_t names[MAX_INPUTS][16];
} graph;

static int graphs;
static hook_proc keyboard_proc, mouse_proc;
static int keyboard_armed, mouse_armed;

static void log_call(const char *format, ...)
{
    const char *path = getenv("AVERGRAPH_LOG");
    FILE *out = path && *path ? fopen(path, "a") : stderr;
    va_list args;
    if (!out)
        return;
    va_start(args, format);
    vfprintf(out, format, args);
    va_end(args);
    fputc('\n', out);
    if (out == stderr)
        fflush(out);
    else
        fclose(out);
}

static int id(graph *g)
{
    return g ? g->id : 0;
}

int BuildATVGraph(graph **out)
{
    int error = atoi(setting("AVERGRAPH_BUILD_ERROR", "0"));
    char *inputs = strdup(setting("AVERGRAPH_INPUTS", "1,2,3")), *next = inputs;
    graph *g;
    log_call("BuildATVGraph -> %d", error);
    *out = NULL;
    if (error) {
        free(inputs);
        return error;
    }
    g = calloc(1, sizeof(graph));
    g->id = ++graphs;
    while (g->count < MAX_INPUTS && *next) {
        char name[16];
        int i;
        g->types[g->count] = strtol(next, &next, 10);
        snprintf(name, sizeof name, "Input %d", g->count);
        for (i = 0; name[i]; i++)
            g->names[g->count][i] = (unsigned char)name[i];
        g->count++;
        next += strspn(next, ", ");
    }
    free(inputs);
    *out = g;
    return 0;
}

int AVerGraph_Run(graph *g)
{
    int error = atoi(setting("AVERGRAPH_RUN_ERROR", "0"));
    log_call("AVerGraph_Run graph=%d -> %d", id(g), error);
    if (!g)
        return E_POINTER;
    return error;
}

int AVerGraph_Stop(graph *g)
{
    log_call("AVerGraph_Stop graph=%d", id(g));
    if (!g)
        return E_POINTER;
    return 0;
}

int SetRoutePin(graph *g, int output, int input, int related)
{
    log_call("SetRoutePin graph=%d output=%d input=%d related=%d", id(g), output, input, related);
    if (!g)
        return E_POINTER;
    if (output < 0 || output >= OUTPUT_PINS || input < 0 || input >= g->count)
        return E_INVALIDARG;
    g->route[output] = input;
    return 0;
}

int GetRoutePin(graph *g, int64_t output, int64_t *input)
{
    log_call("GetRoutePin graph=%d output=%lld", id(g), (long long)output);
    if (!g)
        return E_POINTER;
    if (output < 0 || output >= OUTPUT_PINS)
        return E_INVALIDARG;
    *input = g->route[output];
    return 0;
}

int SetMute(graph *g, int mute)
{
    log_call("SetMute graph=%d mute=%d", id(g), mute);
    if (!g)
        return E_POINTER;
    return 0;
}

int SetVideoWindow(graph *g, void *hwnd, int64_t left, int64_t top, int64_t w, int64_t h)
{
    log_call("SetVideoWindow graph=%d window=%p %lld,%lld %lldx%lld", id(g), hwnd,
             (long long)left, (long long)top, (long long)w, (long long)h);
    if (!g)
        return E_POINTER;
    return 0;
}

int Destroy(graph *g)
{
    log_call("Destroy graph=%d", id(g));
    if (!g)
        return E_POINTER;
    free(g);
    return 0;
}

int GetVideoSourceCount(graph *g, int *count)
{
    log_call("GetVideoSourceCount graph=%d", id(g));
    if (!g)
        return E_POINTER;
    *count = g->count;
    return 0;
}

int GetVideoSourceName(graph *g, int index, uint16_t **name, int64_t *type)
{
    log_call("GetVideoSourceName graph=%d index=%d", id(g), index);
    if (!g)
        return E_POINTER;
    if (index < 0 || index >= g->count)
        return E_INVALIDARG;
    *name = g->names[index];
    *type = g->types[index];
    return 0;
}

int SetViewPart(graph *g, int large)
{
    log_call("SetViewPart graph=%d large=%d", id(g), large);
    if (!g)
        return E_POINTER;
    return 0;
}

int GetWindowSize(int *w, int *h)
{
    log_call("GetWindowSize");
    if (sscanf(setting("AVERGRAPH_WINDOW", "1920x1080"), "%dx%d", w, h) != 2)
        return E_INVALIDARG;
    return 0;
}

int AVerGetFriendlyName(graph *g, uint16_t **name)
{
    log_call("AVerGetFriendlyName graph=%d", id(g));
    *name = FRIENDLY_NAME();
    return 0;
}

int AVerGetDevPath(graph *g, uint16_t **path)
{
    log_call("AVerGetDevPath graph=%d", id(g));
    *path = utf16(setting("AVERGRAPH_DEVPATH", "stub#capture-card#0"));
    return 0;
}

/* The calls below act on the media center window, so they need no graph. */
int RestoreWMCPosition(graph *g)
{
    log_call("RestoreWMCPosition graph=%d", id(g));
    return 0;
}

int AVerSetResolution(graph *g, int w, int h)
{
    log_call("AVerSetResolution graph=%d %dx%d", id(g), w, h);
    return 0;
}

int AVerSetFullScreen(graph *g, int on)
{
    log_call("AVerSetFullScreen graph=%d on=%d", id(g), on);
    return 0;
}

int SetKeyboardHookCallback(hook_proc proc)
{
    log_call("SetKeyboardHookCallback");
    keyboard_proc = proc;
    return 0;
}

int InstallKeyboardHook(int thread)
{
    log_call("InstallKeyboardHook thread=%d", thread);
    keyboard_armed = 1;
    return 0;
}

void UninstallKeyboardHook(void)
{
    log_call("UninstallKeyboardHook");
    keyboard_armed = 0;
}

int ReadKeyboard(uintptr_t wparam, keyboard_data *data, int *key)
{
    log_call("ReadKeyboard 0x%lx -> %u", (unsigned long)wparam, data->vkCode);
    *key = (int)data->vkCode;
    return 1;
}

int SetMouseHookCallback(hook_proc proc)
{
    log_call("SetMouseHookCallback");
    mouse_proc = proc;
    return 0;
}

int InstallMouseHook(int thread)
{
    log_call("InstallMouseHook thread=%d", thread);
    mouse_armed = 1;
    return 0;
}

void UninstallMouseHook(void)
{
    log_call("UninstallMouseHook");
    mouse_armed = 0;
}

int GetMousePosition(uintptr_t wparam, mouse_data *data, int *x, int *y)
{
    log_call("GetMousePosition 0x%lx -> %d,%d", (unsigned long)wparam, data->x, data->y);
    *x = data->x;
    *y = data->y;
    return 1;
}

/*
 * Hands a message to an armed hook as Windows would: a keyboard message (0x100-0x109) with the
 * key code in a, or a mouse message (0x200-0x20E) at the point a, b. Answers 1 when an armed hook
 * took it.
 */
int DeliverHookMessage(uint32_t message, int32_t a, int32_t b)
{
    keyboard_data key = { (uint32_t)a };
    mouse_data mouse = { a, b };
    log_call("DeliverHookMessage 0x%x %d %d", message, a, b);
    if (message >= 0x100 && message <= 0x109 && keyboard_armed && keyboard_proc) {
        keyboard_proc(0, message, &key);
        return 1;
    }
    if (message >= 0x200 && message <= 0x20E && mouse_armed && mouse_proc) {
        mouse_proc(0, message, &mouse);
        return 1;
    }
    return 0;
}
