/* Stand-in for Monkey's Audio's MACDll (which can't be had here, and no served package encodes APE):
 * exactly the functions that EncoderAPE calls. It writes a Monkey's Audio file header (descriptor and
 * header) that TagLib# reads as an APE file with the stream's sample rate, channels and bits, followed
 * by the samples as given, uncompressed: the sound is kept, but it is not a real APE stream. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define VERSION 3990
#define DESCRIPTOR_BYTES 52
#define HEADER_BYTES 24
#define BLOCKS_PER_FRAME 73728

typedef struct
{
    int16_t wFormatTag;
    int16_t nChannels;
    int32_t nSamplesPerSec;
    int32_t nAvgBytesPerSec;
    int16_t nBlockAlign;
    int16_t wBitsPerSample;
    int16_t cbSize;
} WAVEFORMATEX;

typedef struct
{
    FILE *file;
    WAVEFORMATEX format;
    int level;
    uint32_t data_bytes;
} COMPRESSOR;

static void put16(unsigned char *p, uint32_t value)
{
    p[0] = (unsigned char)value;
    p[1] = (unsigned char)(value >> 8);
}

static void put32(unsigned char *p, uint32_t value)
{
    put16(p, value);
    put16(p + 2, value >> 16);
}

static int write_header(COMPRESSOR *c)
{
    unsigned char h[DESCRIPTOR_BYTES + HEADER_BYTES] = {0};
    uint32_t blocks = c->data_bytes / c->format.nBlockAlign;
    uint32_t frames = (blocks + BLOCKS_PER_FRAME - 1) / BLOCKS_PER_FRAME;
    memcpy(h, "MAC ", 4);
    put16(h + 4, VERSION);
    put32(h + 8, DESCRIPTOR_BYTES);
    put32(h + 12, HEADER_BYTES);
    put32(h + 24, c->data_bytes); /* frame data bytes; seek table, WAV header and terminating data are empty */
    put16(h + DESCRIPTOR_BYTES, c->level);
    put32(h + DESCRIPTOR_BYTES + 4, BLOCKS_PER_FRAME);
    put32(h + DESCRIPTOR_BYTES + 8, frames ? blocks - (frames - 1) * BLOCKS_PER_FRAME : 0);
    put32(h + DESCRIPTOR_BYTES + 12, frames);
    put16(h + DESCRIPTOR_BYTES + 16, c->format.wBitsPerSample);
    put16(h + DESCRIPTOR_BYTES + 18, c->format.nChannels);
    put32(h + DESCRIPTOR_BYTES + 20, c->format.nSamplesPerSec);
    return fseek(c->file, 0, SEEK_SET) == 0 && fwrite(h, sizeof h, 1, c->file) == 1 ? 0 : -1;
}

void *c_APECompress_Create(int *error)
{
    COMPRESSOR *c = calloc(1, sizeof *c);
    *error = c ? 0 : -1;
    return c;
}

void c_APECompress_Destroy(COMPRESSOR *c)
{
    if (c && c->file)
        fclose(c->file);
    free(c);
}

int c_APECompress_Start(COMPRESSOR *c, const char *file, const WAVEFORMATEX *format, int max_audio_bytes, int level,
                        const void *header_data, int header_bytes)
{
    (void)max_audio_bytes, (void)header_data, (void)header_bytes;
    if (format->nBlockAlign <= 0 || !(c->file = fopen(file, "wb")))
        return -1;
    c->format = *format;
    c->level = level;
    c->data_bytes = 0;
    return write_header(c);
}

int c_APECompress_AddData(COMPRESSOR *c, const unsigned char *data, int bytes)
{
    if (!c->file || fwrite(data, 1, bytes, c->file) != (size_t)bytes)
        return -1;
    c->data_bytes += bytes;
    return 0;
}

int c_APECompress_Finish(COMPRESSOR *c, const unsigned char *terminating_data, int terminating_bytes, int wav_terminating_bytes)
{
    int ret;
    (void)terminating_data, (void)terminating_bytes, (void)wav_terminating_bytes;
    if (!c->file)
        return -1;
    ret = write_header(c);
    if (fclose(c->file) != 0)
        ret = -1;
    c->file = NULL;
    return ret;
}
