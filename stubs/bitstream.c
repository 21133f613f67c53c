/* Replacement for the host library's memory bitstream reader (mpeg4ip-style CMemoryBitstream):
 * +0 the loaded bytes, +4 the bit position, +8 the bit count. Bits are read most significant
 * first; reading past the end, or more than 32 bits at once, throws as SetBitstreamPosition
 * does. */
#include <stdlib.h>
#include <string.h>
#include "stubs.h"

typedef struct {
    unsigned char *bytes;
    unsigned position, count;
} bitstream;

void WriteBitstreamBytes(bitstream *stream, const unsigned char *bytes, unsigned size)
{
    stream->bytes = realloc(stream->bytes, stream->count / 8 + size);
    memcpy(stream->bytes + stream->count / 8, bytes, size);
    stream->count += size * 8;
}

unsigned ReadBitstreamBits(bitstream *stream, unsigned bits)
{
    if (bits > 32 || stream->position + bits > stream->count)
        raise_managed("System.Runtime.InteropServices", "SEHException", "External component has thrown an exception.");
    unsigned value = 0;
    for (; bits > 0; bits--, stream->position++)
        value = (value << 1) | ((stream->bytes[stream->position / 8] >> (7 - stream->position % 8)) & 1u);
    return value;
}
