/*
 * Stand-in for the capture card's native colour library (..\System32\AVerColorAPI.dll). There is
 * no device behind it: each colour type keeps a value within its range, starting at its default.
 * Setting: AVERGRAPH_NAME, the friendly name, shared with the graph stand-in.
 */
#include "settings.h"

#define E_INVALIDARG ((int)0x80070057)

/* Brightness, contrast, hue and saturation: minimum, maximum and default. */
static const int ranges[][3] = { { 0, 255, 128 }, { 0, 255, 128 }, { -180, 180, 0 }, { 0, 200, 100 } };
#define TYPES ((int)(sizeof ranges / sizeof ranges[0]))

typedef struct { int values[TYPES]; } colour;

int CreateInstance(colour **out)
{
    int i;
    *out = malloc(sizeof(colour));
    for (i = 0; i < TYPES; i++)
        (*out)->values[i] = ranges[i][2];
    return 0;
}

int GetVideoColor(colour *c, int type, int *value)
{
    if (type < 0 || type >= TYPES)
        return E_INVALIDARG;
    *value = c->values[type];
    return 0;
}

int SetVideoColor(colour *c, int type, int value)
{
    if (type < 0 || type >= TYPES || value < ranges[type][0] || value > ranges[type][1])
        return E_INVALIDARG;
    c->values[type] = value;
    return 0;
}

int GetColorRange(colour *c, int type, int *min, int *max, int *def)
{
    if (type < 0 || type >= TYPES)
        return E_INVALIDARG;
    *min = ranges[type][0];
    *max = ranges[type][1];
    *def = ranges[type][2];
    return 0;
}

int GetFriendlyName(colour *c, uint16_t **name)
{
    *name = FRIENDLY_NAME();
    return 0;
}
