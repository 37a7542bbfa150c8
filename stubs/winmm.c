/* Stand-in for winmm.dll's PlaySound off Windows: it drives no sound device. It answers as PlaySound does
   for what it is given: true for a null sound (a stop), true for a file that opens and starts with a
   RIFF/WAVE header, false otherwise. Directory.Build.targets builds it as winmm.dll.so beside each program. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

int PlaySound(const uint16_t *sound, void *module, int flags)
{
    char path[4096];
    unsigned char header[12];
    size_t length = 0;
    (void)module;
    (void)flags;
    if (!sound) return 1;
    /* The path arrives as UTF-16; fopen takes UTF-8. */
    for (; *sound && length + 4 < sizeof path; sound++)
    {
        uint32_t c = *sound;
        if (c >= 0xD800 && c < 0xDC00 && sound[1] >= 0xDC00 && sound[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++sound - 0xDC00);
        if (c < 0x80) path[length++] = (char)c;
        else
        {
            int extra = c < 0x800 ? 1 : c < 0x10000 ? 2 : 3;
            path[length++] = (char)(((0xFF00 >> (extra + 1)) & 0xFF) | (c >> (6 * extra)));
            while (extra--) path[length++] = (char)(0x80 | ((c >> (6 * extra)) & 0x3F));
        }
    }
    path[length] = 0;
    FILE *file = fopen(path, "rb");
    if (!file) return 0;
    int wave = fread(header, 1, sizeof header, file) == sizeof header && !memcmp(header, "RIFF", 4) && !memcmp(header + 8, "WAVE", 4);
    fclose(file);
    return wave;
}
