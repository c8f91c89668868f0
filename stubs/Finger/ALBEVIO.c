/* Stand-in for ALBEVIO.dll, the native fingerprint quality library 006 wraps: a plain score computed from the image.
   The image is cut into 16x16 blocks; a block whose grey levels spread (standard deviation) past 30 holds print, and
   each such block gives one minutia at its centre. The quality class 1 (best) to 5 follows the mean spread. */
#include <math.h>
#include <stdint.h>

#define ALBEVIO_MAX_MINUTIAE 1000
#define ALBEVIO_NO_ERROR 0
#define ALBEVIO_EMPTY_IMG 1
#define ALBEVIO_TOO_FEW_MINUTIAE 2

#pragma pack(push, 1)
typedef struct { int32_t x, y, direction, type; double reliability; } ALBEVIO_MINUTIA_DESCRIPTOR;
typedef struct { ALBEVIO_MINUTIA_DESCRIPTOR MinutiaeList[ALBEVIO_MAX_MINUTIAE]; int32_t MinutiaeNumber; } ALBEVIO_MINUTIAE_INFO;
#pragma pack(pop)

int ALBEVIO_GetImageQuality(const unsigned char *image, int width, int height, int *quality, ALBEVIO_MINUTIAE_INFO *info)
{
    const int B = 16;
    double spreads = 0;
    int blocks = 0;
    info->MinutiaeNumber = 0;
    *quality = 255;
    if (!image || width < B || height < B)
        return ALBEVIO_EMPTY_IMG;
    for (int by = 0; by + B <= height; by += B)
        for (int bx = 0; bx + B <= width; bx += B) {
            double sum = 0, sq = 0, gx = 0, gy = 0;
            for (int y = by; y < by + B; y++)
                for (int x = bx; x < bx + B; x++) {
                    double p = image[y * width + x];
                    sum += p;
                    sq += p * p;
                    if (x + 1 < bx + B) gx += image[y * width + x + 1] - p;
                    if (y + 1 < by + B) gy += image[(y + 1) * width + x] - p;
                }
            double mean = sum / (B * B), spread = sqrt(sq / (B * B) - mean * mean);
            if (spread <= 30)
                continue;
            spreads += spread;
            if (blocks < ALBEVIO_MAX_MINUTIAE) {
                ALBEVIO_MINUTIA_DESCRIPTOR *m = &info->MinutiaeList[blocks];
                m->x = bx + B / 2;
                m->y = by + B / 2;
                m->direction = (int)(atan2(gy, gx) * 180 / M_PI + 360) % 360;
                m->type = (bx / B + by / B) % 2;
                m->reliability = spread > 128 ? 1.0 : spread / 128;
            }
            blocks++;
        }
    if (blocks == 0)
        return ALBEVIO_EMPTY_IMG;
    info->MinutiaeNumber = blocks < ALBEVIO_MAX_MINUTIAE ? blocks : ALBEVIO_MAX_MINUTIAE;
    if (blocks < 10)
        return ALBEVIO_TOO_FEW_MINUTIAE;
    double mean = spreads / blocks;
    *quality = mean > 80 ? 1 : mean > 65 ? 2 : mean > 50 ? 3 : mean > 40 ? 4 : 5;
    return ALBEVIO_NO_ERROR;
}

void ALBEVIO_GetVersion(unsigned char *v1, unsigned char *v2, unsigned char *v3, unsigned char *v4)
{
    *v1 = 1; *v2 = 0; *v3 = 0; *v4 = 0;
}
