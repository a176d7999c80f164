/* Stand-in for the phone's SamsungMobileSDK_1 library: the accelerometer and the light sensor read
 * the device folder's files ($DEVICE_DIR, /tmp/device when unset): "accelerometer" holds "x y z" in g,
 * "light" the illuminance in lux. A missing or unreadable file gives the SDK's failure code. */
#include <stdio.h>
#include <stdlib.h>

#define SMI_SUCCESS 0
#define SMI_DEVICE_NOT_FOUND 2

typedef struct
{
    float x, y, z;
} SmiAccelerometerVector;

static FILE *open_sensor(const char *name)
{
    char path[4096];
    const char *dir = getenv("DEVICE_DIR");
    snprintf(path, sizeof path, "%s/%s", dir == NULL || *dir == '\0' ? "/tmp/device" : dir, name);
    return fopen(path, "r");
}

int SmiAccelerometerGetVector(SmiAccelerometerVector *vector)
{
    SmiAccelerometerVector read;
    FILE *f = open_sensor("accelerometer");
    if (f == NULL)
        return SMI_DEVICE_NOT_FOUND;
    int ok = fscanf(f, "%f %f %f", &read.x, &read.y, &read.z) == 3;
    fclose(f);
    if (!ok)
        return SMI_DEVICE_NOT_FOUND;
    *vector = read;
    return SMI_SUCCESS;
}

int SmiLightSensorGetIlluminance(int *illuminance)
{
    int read;
    FILE *f = open_sensor("light");
    if (f == NULL)
        return SMI_DEVICE_NOT_FOUND;
    int ok = fscanf(f, "%d", &read) == 1;
    fclose(f);
    if (!ok)
        return SMI_DEVICE_NOT_FOUND;
    *illuminance = read;
    return SMI_SUCCESS;
}
