/* Stand-in for the Windows kernel32 calls the fingerprint parts make (Mono has none): private-profile INI files
   (GetPrivateProfileString, WritePrivateProfileString; UTF-16 strings, the path may hold backslashes) and console
   colours (GetStdHandle, SetConsoleTextAttribute, as ANSI escapes). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>
#include <ctype.h>
#include <unistd.h>

typedef uint16_t wchar16;

static void narrow(const wchar16 *w, char *out, size_t size)
{
    size_t i = 0;
    for (; w && w[i] && i + 1 < size; i++)
        out[i] = w[i] < 128 ? (char)w[i] : '?';
    out[i] = 0;
}

/* The Windows path as a Linux one: backslashes become slashes, doubled slashes collapse. */
static void path_of(const wchar16 *w, char *out, size_t size)
{
    char raw[4096];
    size_t j = 0;
    narrow(w, raw, sizeof raw);
    for (size_t i = 0; raw[i] && j + 1 < size; i++) {
        char c = raw[i] == '\\' ? '/' : raw[i];
        if (c == '/' && j > 0 && out[j - 1] == '/')
            continue;
        out[j++] = c;
    }
    out[j] = 0;
}

static char *trim(char *s)
{
    while (isspace((unsigned char)*s)) s++;
    char *e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

/* Finds key in section; returns the value's copy in value, or 0 when absent. */
static int lookup(const char *file, const char *section, const char *key, char *value, size_t size)
{
    FILE *f = fopen(file, "r");
    char line[4096];
    int in = 0, found = 0;
    if (!f) return 0;
    while (!found && fgets(line, sizeof line, f)) {
        char *s = trim(line);
        if (*s == '[') {
            char *e = strchr(s, ']');
            if (e) *e = 0;
            in = strcasecmp(trim(s + 1), section) == 0;
        } else if (in && *s != ';' && strchr(s, '=')) {
            char *eq = strchr(s, '=');
            *eq = 0;
            if (strcasecmp(trim(s), key) == 0) {
                snprintf(value, size, "%s", trim(eq + 1));
                found = 1;
            }
        }
    }
    fclose(f);
    return found;
}

uint32_t GetPrivateProfileString(const wchar16 *app, const wchar16 *key, const wchar16 *def, wchar16 *ret, uint32_t size, const wchar16 *file)
{
    char section[512], name[512], path[4096], value[4096];
    uint32_t n = 0;
    if (!ret || size == 0) return 0;
    narrow(app, section, sizeof section);
    narrow(key, name, sizeof name);
    path_of(file, path, sizeof path);
    if (!lookup(path, section, name, value, sizeof value))
        narrow(def, value, sizeof value);
    for (; value[n] && n + 1 < size; n++)
        ret[n] = (unsigned char)value[n];
    ret[n] = 0;
    return n;
}

/* Sets key in section (adding either when missing); a null value removes the key. */
unsigned long WritePrivateProfileString(const wchar16 *app, const wchar16 *key, const wchar16 *val, const wchar16 *file)
{
    char section[512], name[512], path[4096], value[4096], line[4096], copy[4096];
    char *out = NULL;
    size_t outlen = 0;
    int in = 0, done = 0;
    FILE *f, *mem;
    narrow(app, section, sizeof section);
    narrow(key, name, sizeof name);
    narrow(val, value, sizeof value);
    path_of(file, path, sizeof path);
    mem = open_memstream(&out, &outlen);
    f = fopen(path, "r");
    while (f && fgets(line, sizeof line, f)) {
        char *s;
        snprintf(copy, sizeof copy, "%s", line);
        s = trim(copy);
        if (*s == '[') {
            if (in && !done && val) { fprintf(mem, "%s=%s\n", name, value); done = 1; }
            char *e = strchr(s, ']');
            if (e) *e = 0;
            in = strcasecmp(trim(s + 1), section) == 0;
        } else if (in && strchr(s, '=')) {
            char *eq = strchr(s, '=');
            *eq = 0;
            if (strcasecmp(trim(s), name) == 0) {
                if (val && !done) fprintf(mem, "%s=%s\n", name, value);
                done = 1;
                continue;
            }
        }
        fputs(line, mem);
    }
    if (f) fclose(f);
    if (!done && val) {
        if (!in) fprintf(mem, "[%s]\n", section);
        fprintf(mem, "%s=%s\n", name, value);
    }
    fclose(mem);
    f = fopen(path, "w");
    if (f) { fwrite(out, 1, outlen, f); fclose(f); }
    free(out);
    return f != NULL;
}

/* STD_INPUT_HANDLE, STD_OUTPUT_HANDLE and STD_ERROR_HANDLE (-10, -11, -12) as file descriptors, offset from 0. */
intptr_t GetStdHandle(uint32_t which)
{
    return 100 + (intptr_t)(-10 - (int32_t)which);
}

/* Windows text attributes (blue 1, green 2, red 4, intensity 8) as an ANSI colour. */
int SetConsoleTextAttribute(intptr_t handle, int attributes)
{
    char esc[16];
    int colour = ((attributes & 4) ? 1 : 0) | ((attributes & 2) ? 2 : 0) | ((attributes & 1) ? 4 : 0);
    int n = snprintf(esc, sizeof esc, "\033[%dm", ((attributes & 8) ? 90 : 30) + colour);
    return write((int)(handle - 100), esc, n) == n;
}
