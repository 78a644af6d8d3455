/*
 * Stand-in for the Windows API that CarePlanApp P/Invokes (kernel32, user32), mapped with Mono
 * <dllmap> entries. GetPrivateProfileString / WritePrivateProfileString really read and write INI
 * files (Config.Get / Config.Set); the user32 calls are plain stand-ins for the desktop: no hook
 * is installed and no window is moved.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/syscall.h>
#include <unistd.h>

/* Removes leading and trailing blanks in place. */
static char *trim(char *s)
{
    while (*s && isspace((unsigned char)*s)) s++;
    char *end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = '\0';
    return s;
}

/* Reads the whole file; NULL when it cannot be read. */
static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = malloc(size + 1);
    size_t n = fread(text, 1, size, f);
    text[n] = '\0';
    fclose(f);
    return text;
}

/* Is the line "[section]"? */
static int is_section(const char *line, const char *section)
{
    char buf[1024];
    snprintf(buf, sizeof buf, "%s", line);
    char *s = trim(buf);
    size_t len = strlen(s);
    if (len < 2 || s[0] != '[' || s[len - 1] != ']') return 0;
    s[len - 1] = '\0';
    return section == NULL || strcasecmp(trim(s + 1), section) == 0;
}

/* Is the line "key=..."? Then *value points at the value in buf. */
static int is_key(const char *line, const char *key, char *buf, size_t size, char **value)
{
    snprintf(buf, size, "%s", line);
    char *eq = strchr(buf, '=');
    if (!eq) return 0;
    *eq = '\0';
    if (strcasecmp(trim(buf), key) != 0) return 0;
    *value = trim(eq + 1);
    return 1;
}

uint32_t GetPrivateProfileString(const char *section, const char *key, const char *def,
                                 char *returned, uint32_t size, const char *file)
{
    if (returned == NULL || size == 0) return 0;
    char defbuf[1024];
    snprintf(defbuf, sizeof defbuf, "%s", def ? def : "");
    const char *result = trim(defbuf);
    char *text = section && key ? read_file(file) : NULL;
    char linebuf[4096];
    if (text) {
        int in_section = 0;
        for (char *line = strtok(text, "\r\n"); line; line = strtok(NULL, "\r\n")) {
            char *value;
            if (is_section(line, NULL)) {
                in_section = is_section(line, section);
            } else if (in_section && is_key(line, key, linebuf, sizeof linebuf, &value)) {
                size_t len = strlen(value);
                if (len >= 2 && (value[0] == '"' || value[0] == '\'') && value[len - 1] == value[0]) {
                    value[len - 1] = '\0';
                    value++;
                }
                result = value;
                break;
            }
        }
    }
    /* The value is cut to size - 1 characters; the count copied is returned. */
    size_t n = strlen(result);
    if (n > size - 1) n = size - 1;
    memcpy(returned, result, n);
    returned[n] = '\0';
    free(text);
    return (uint32_t)n;
}

int32_t WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    if (section == NULL) return 0;
    char *text = read_file(file);
    FILE *out = fopen(file, "wb");
    if (!out) {
        free(text);
        return 0;
    }
    int in_section = 0, section_found = 0, written = 0;
    char linebuf[4096];
    if (text) {
        for (char *line = strtok(text, "\r\n"); line; line = strtok(NULL, "\r\n")) {
            char *old;
            if (is_section(line, NULL)) {
                if (in_section && !written && key && value) {
                    fprintf(out, "%s=%s\r\n", key, value);
                    written = 1;
                }
                in_section = is_section(line, section);
                section_found |= in_section;
                /* A NULL key deletes the whole section. */
                if (in_section && key == NULL) continue;
            } else if (in_section && key == NULL) {
                continue;
            } else if (in_section && is_key(line, key, linebuf, sizeof linebuf, &old)) {
                /* A NULL value deletes the key. */
                if (value && !written) fprintf(out, "%s=%s\r\n", key, value);
                written = 1;
                continue;
            }
            fprintf(out, "%s\r\n", line);
        }
    }
    if (key && value && !written) {
        if (!section_found) fprintf(out, "[%s]\r\n", section);
        fprintf(out, "%s=%s\r\n", key, value);
    }
    fclose(out);
    free(text);
    return 1;
}

intptr_t GetCurrentThreadId(void)
{
    return (intptr_t)syscall(SYS_gettid);
}

/* user32: the desktop calls that NativeAPI and ErrorMessageBox make. */
intptr_t GetWindowLong(intptr_t hwnd, int index) { return 0; }

int32_t GetWindowRect(intptr_t hwnd, int32_t *rect)
{
    memset(rect, 0, 4 * sizeof(int32_t));
    return 0;
}

int32_t SetWindowPos(intptr_t hwnd, int after, int x, int y, int cx, int cy, uint32_t flags) { return 0; }

/* No hook is installed: the dialog opens where the toolkit puts it. */
intptr_t SetWindowsHookEx(int id, void *proc, intptr_t module, intptr_t thread) { return 0; }

int32_t UnhookWindowsHookEx(intptr_t hook) { return 0; }

intptr_t CallNextHookEx(intptr_t hook, int code, intptr_t wparam, intptr_t lparam) { return 0; }

int32_t MessageBeep(uint32_t type) { return 1; }
