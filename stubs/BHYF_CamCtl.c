/*
 * Stand-in for BHYF_CamCtl.dll, the camera maker's native camera-control library (not to be had).
 */
#include <string.h>

short BHYF_Camctl_AutoAddStrote(int width, int height, int size, unsigned char *src, unsigned char *dst)
{
    memcpy(dst, src, size);
    return 1;
}

int BHYF_Camctl_RGB2BGR_Data(int width, int height, int size, unsigned char *buffer)
{
    for (int i = 0; i + 2 < size; i += 3) {
        unsigned char first = buffer[i];
        buffer[i] = buffer[i + 2];
        buffer[i + 2] = first;
    }
    return 1;
}
