/* Stand-in for the phone's coredll: only the entry points that the project's DllImports call.
 * The phone's state is plain text files in the device folder, $DEVICE_DIR (/tmp/device when unset):
 * power, leds, keys, speaker and StartUp/ are written here; windows/ (kept by the MessageWindow
 * stand-in) is read here; mutex.NAME files are the named mutexes. */
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_ALREADY_EXISTS 183
#define POWER_STATE_ON 0x00010000
#define POWER_STATE_IDLE 0x00100000
#define NLED_COUNT_INFO_ID 0
#define NLED_SETTINGS_INFO_ID 2
#define LED_COUNT 12 /* LED 11 is the vibrator */
#define KEYEVENTF_KEYUP 0x0002
#define CSIDL_STARTUP 0x0007
#define MAX_PATH 260

static char *device_path(char *path, size_t size, const char *name)
{
    const char *dir = getenv("DEVICE_DIR");
    if (dir == NULL || *dir == '\0')
        dir = "/tmp/device";
    mkdir(dir, 0777);
    snprintf(path, size, "%s/%s", dir, name);
    return path;
}

static void write_device_file(const char *name, const char *mode, const char *text)
{
    char path[4096];
    FILE *f = fopen(device_path(path, sizeof path, name), mode);
    if (f == NULL)
        return;
    fputs(text, f);
    fclose(f);
}

/* A named mutex is a lock file: the first creator locks it, and the lock ends with its process. */
void *CreateMutex(void *attributes, int initialOwner, const char *name)
{
    char path[4096], file[4096];
    snprintf(file, sizeof file, "mutex.%s", name);
    int fd = open(device_path(path, sizeof path, file), O_RDWR | O_CREAT | O_CLOEXEC, 0666);
    if (fd < 0)
        return NULL;
    errno = flock(fd, LOCK_EX | LOCK_NB) == 0 ? 0 : ERROR_ALREADY_EXISTS;
    return (void *)(intptr_t)(fd + 1);
}

int ReleaseMutex(void *mutex)
{
    return fcntl((int)(intptr_t)mutex - 1, F_GETFD) != -1;
}

/* Reads windows/HANDLE ("pid port", then the title); true while the owning process lives. */
static int read_window(const char *handle, long *pid, char *title, size_t size)
{
    char path[4096], file[4096];
    snprintf(file, sizeof file, "windows/%s", handle);
    FILE *f = fopen(device_path(path, sizeof path, file), "r");
    if (f == NULL)
        return 0;
    title[0] = '\0';
    int ok = fscanf(f, "%ld %*d", pid) == 1 && fgetc(f) == '\n' && fgets(title, size, f) != NULL;
    fclose(f);
    title[strcspn(title, "\n")] = '\0';
    return ok && (kill((pid_t)*pid, 0) == 0 || errno == EPERM);
}

void *FindWindow(const void *className, const char *windowName)
{
    char path[4096], title[4096];
    long pid;
    void *found = NULL;
    struct dirent *entry;
    DIR *dir = opendir(device_path(path, sizeof path, "windows"));
    if (dir == NULL)
        return NULL;
    while (found == NULL && (entry = readdir(dir)) != NULL)
        if (entry->d_name[0] != '.' && read_window(entry->d_name, &pid, title, sizeof title) && strcmp(title, windowName) == 0)
            found = (void *)(intptr_t)strtoll(entry->d_name, NULL, 10);
    closedir(dir);
    return found;
}

unsigned GetWindowThreadProcessId(void *window, unsigned *processId)
{
    char handle[32], title[4096];
    long pid = 0;
    snprintf(handle, sizeof handle, "%lld", (long long)(intptr_t)window);
    if (!read_window(handle, &pid, title, sizeof title))
        pid = 0;
    if (processId != NULL)
        *processId = (unsigned)pid;
    return (unsigned)pid;
}

/* power: "on", "idle" (screen off) or the state's number. */
int SetSystemPowerState(const char *stateName, int state, int flags)
{
    char text[32];
    snprintf(text, sizeof text, state == POWER_STATE_ON ? "on\n" : state == POWER_STATE_IDLE ? "idle\n" : "0x%08x\n", state);
    write_device_file("power", "w", text);
    return 0;
}

int NLedGetDeviceInfo(unsigned infoId, int *info)
{
    if (infoId != NLED_COUNT_INFO_ID)
        return 0;
    info[0] = LED_COUNT;
    return 1;
}

/* leds: one line per change, the LED number and OFF, ON or BLINK. */
int NLedSetDevice(unsigned infoId, const int *settings)
{
    static const char *states[] = { "OFF", "ON", "BLINK" };
    char line[64];
    if (infoId != NLED_SETTINGS_INFO_ID || settings[0] < 0 || settings[0] >= LED_COUNT || settings[1] < 0 || settings[1] > 2)
        return 0;
    snprintf(line, sizeof line, "%d %s\n", settings[0], states[settings[1]]);
    write_device_file("leds", "a", line);
    return 1;
}

/* keys: one line per key sent, its virtual key code; the release of a key adds nothing. */
void keybd_event(unsigned char virtualKey, unsigned char scanCode, unsigned flags, unsigned extraInfo)
{
    char line[16];
    if (flags & KEYEVENTF_KEYUP)
        return;
    snprintf(line, sizeof line, "%u\n", virtualKey);
    write_device_file("keys", "a", line);
}

int SetSpeakerPhone(int on)
{
    write_device_file("speaker", "w", on ? "on\n" : "off\n");
    return 1;
}

/* The programs started with the phone: the device folder's StartUp/, one entry per program. */
int SHGetSpecialFolderPath(void *owner, char *path, int folder, int create)
{
    if (folder != CSIDL_STARTUP)
        return 0;
    device_path(path, MAX_PATH, "StartUp");
    return !create || mkdir(path, 0777) == 0 || errno == EEXIST;
}

int SHCreateShortcut(const char *shortcut, const char *target)
{
    FILE *f = fopen(shortcut, "w");
    if (f == NULL)
        return 0;
    fprintf(f, "%s\n", target);
    fclose(f);
    return 1;
}
