/* Shared by the card's stand-ins (AVerGraphAPI.c, AVerColorAPI.c): their settings. */
#include <stdint.h>
#include <stdlib.h>

#define FRIENDLY_NAME() utf16(setting("AVERGRAPH_NAME", "Capture card stand-in"))

static uint16_t text[256];

static const char *setting(const char *name, const char *fallback)
{
    const char *value = getenv(name);
    return value && *value ? value : fallback;
}

/* Widens an ASCII setting to the UTF-16 that Marshal.PtrToStringUni reads. */
static uint16_t *utf16(const char *value)
{
    size_t i;
    for (i = 0; value[i] && i < 255; i++)
        text[i] = (unsigned char)value[i];
    text[i] = 0;
    return text;
}
