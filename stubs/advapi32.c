/* Stand-in for the Windows service control manager's advapi32.dll, used off Windows only.
 * A service is a file in the folder that SCM_DIR names (else scm under the current folder) with
 * four lines: display name, program path, dependencies joined by commas, status. Handles are the
 * paths of the folder and of a service's file. Strings arrive as UTF-16 (CharSet.Unicode). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

typedef uint16_t WCHAR;

/* Writes a UTF-16 string as UTF-8; returns what follows its terminating null. */
static const WCHAR *put(const WCHAR *s, FILE *f)
{
    for (; *s; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80)
            fputc(c, f);
        else if (c < 0x800)
            fprintf(f, "%c%c", 0xC0 | c >> 6, 0x80 | (c & 0x3F));
        else if (c < 0x10000)
            fprintf(f, "%c%c%c", 0xE0 | c >> 12, 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
        else
            fprintf(f, "%c%c%c%c", 0xF0 | c >> 18, 0x80 | (c >> 12 & 0x3F), 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
    }
    return s + 1;
}

static char *service_file(const char *scm, const WCHAR *name)
{
    char *file;
    size_t size;
    FILE *f = open_memstream(&file, &size);
    fprintf(f, "%s/", scm);
    put(name, f);
    fclose(f);
    return file;
}

void *OpenSCManagerW(const WCHAR *machine, const WCHAR *database, uint32_t desiredAccess)
{
    const char *scm = getenv("SCM_DIR");
    return strdup(scm ? scm : "scm");
}

void *CreateServiceW(char *scm, const WCHAR *name, const WCHAR *displayName, uint32_t desiredAccess,
                     uint32_t serviceType, uint32_t startType, uint32_t errorControl,
                     const WCHAR *path, const WCHAR *loadOrderGroup, uint32_t *tagId,
                     const WCHAR *dependencies, const WCHAR *account, const WCHAR *password)
{
    char *file = service_file(scm, name);
    mkdir(scm, 0777);
    FILE *f = fopen(file, "wx"); /* fails when the service exists already */
    if (!f) {
        free(file);
        return NULL;
    }
    put(displayName, f);
    fputc('\n', f);
    put(path, f);
    fputc('\n', f);
    for (const WCHAR *d = dependencies; d && *d;) {
        if (d != dependencies)
            fputc(',', f);
        d = put(d, f);
    }
    fputs("\nStopped\n", f);
    fclose(f);
    return file;
}

void *OpenServiceW(char *scm, const WCHAR *name, uint32_t desiredAccess)
{
    char *file = service_file(scm, name);
    if (access(file, F_OK) == 0)
        return file;
    free(file);
    return NULL;
}

int DeleteService(char *service)
{
    return unlink(service) == 0;
}

int CloseServiceHandle(void *handle)
{
    free(handle);
    return 1;
}
