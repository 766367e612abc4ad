/* Stand-in for the Windows API library kernel32 off Windows: the one function 002_PDFA3 calls by DllImport,
 * GetPrivateProfileString, reading an INI file. Built into libkernel32.so beside lanrera.exe (lanrera.csproj),
 * where Mono finds it for [DllImport("kernel32")]. The Windows path's '\' separators are read as '/'. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = '\0';
    return s;
}

/* Copies value (or def when the file, section or key is missing) into ret, cut to size-1 characters,
 * one pair of enclosing quotes removed; returns the number of characters copied. */
int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *file)
{
    char line[4096], *path, *p;
    const char *value = def ? def : "";
    char *found = NULL;
    int insection = 0, n;
    FILE *f;

    path = strdup(file ? file : "");
    for (p = path; *p; p++)
        if (*p == '\\') *p = '/';
    f = fopen(path, "r");
    free(path);
    if (f) {
        while (!found && fgets(line, sizeof line, f)) {
            char *s = line;
            if ((unsigned char)s[0] == 0xEF && (unsigned char)s[1] == 0xBB && (unsigned char)s[2] == 0xBF) s += 3;
            s = trim(s);
            if (*s == '[') {
                char *end = strchr(s, ']');
                if (end) *end = '\0';
                insection = strcasecmp(trim(s + 1), section) == 0;
            } else if (insection && *s != ';' && (p = strchr(s, '=')) != NULL) {
                *p = '\0';
                if (strcasecmp(trim(s), key) == 0) found = strdup(trim(p + 1));
            }
        }
        fclose(f);
    }
    if (found) {
        n = strlen(found);
        if (n >= 2 && (found[0] == '"' || found[0] == '\'') && found[n - 1] == found[0]) {
            found[n - 1] = '\0';
            memmove(found, found + 1, n - 1);
        }
        value = found;
    }
    n = 0;
    if (size > 0) {
        n = strlen(value);
        if (n > size - 1) n = size - 1;
        memcpy(ret, value, n);
        ret[n] = '\0';
    }
    free(found);
    return n;
}
