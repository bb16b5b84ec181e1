/* Stand-in for kernel32's INI functions, GetPrivateProfileString and WritePrivateProfileString,
   which Mono on Linux lacks. The build compiles it with gcc into libkernel32.so beside
   CDInstallHelper.dll, where Mono finds it for DllImport("kernel32"). Section and key names
   compare without regard to case; spaces around names and values are trimmed. */
#include <ctype.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Where a key stands in the text: the key's line, and the end of its section's last line. */
struct place
{
    const char *section_end, *line, *line_end, *value, *value_end;
};

/* The whole file, zero-terminated; "" for a missing file, NULL when it can't be read. */
static char *read_file(const char *path)
{
    FILE *file = fopen(path, "rb");
    char *text;
    long size;
    if (!file)
        return errno == ENOENT ? calloc(1, 1) : NULL;
    fseek(file, 0, SEEK_END);
    size = ftell(file);
    fseek(file, 0, SEEK_SET);
    text = malloc(size + 1);
    text[fread(text, 1, size, file)] = '\0';
    fclose(file);
    return text;
}

static void trim(const char **start, const char **end)
{
    while (*start < *end && isspace((unsigned char)**start))
        (*start)++;
    while (*end > *start && isspace((unsigned char)(*end)[-1]))
        (*end)--;
}

static int same_name(const char *start, const char *end, const char *name)
{
    const char *name_end = name + strlen(name);
    trim(&start, &end);
    trim(&name, &name_end);
    return end - start == name_end - name && strncasecmp(start, name, end - start) == 0;
}

static void find(const char *text, const char *section, const char *key, struct place *place)
{
    const char *line = text;
    memset(place, 0, sizeof *place);
    while (*line)
    {
        const char *line_end = strchr(line, '\n'), *start = line, *end, *next;
        if (!line_end)
            line_end = line + strlen(line);
        next = *line_end ? line_end + 1 : line_end;
        if (line_end > line && line_end[-1] == '\r')
            line_end--;
        end = line_end;
        trim(&start, &end);
        if (start < end && *start == '[')
        {
            const char *close = memchr(start, ']', end - start);
            if (place->section_end)
                return;
            if (close && same_name(start + 1, close, section))
                place->section_end = next;
        }
        else if (place->section_end && start < end)
        {
            const char *equals = memchr(start, '=', end - start);
            place->section_end = next;
            if (equals && same_name(start, equals, key))
            {
                place->line = line;
                place->line_end = line_end;
                place->value = equals + 1;
                place->value_end = end;
                trim(&place->value, &place->value_end);
                return;
            }
        }
        line = next;
    }
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size, const char *path)
{
    char *text = read_file(path);
    const char *value = def ? def : "", *value_end = value + strlen(value);
    struct place place;
    int length;
    if (text)
    {
        find(text, section, key, &place);
        if (place.line)
        {
            value = place.value;
            value_end = place.value_end;
        }
    }
    length = value_end - value < size - 1 ? (int)(value_end - value) : size - 1;
    if (length < 0)
        length = 0;
    else
    {
        memcpy(buffer, value, length);
        buffer[length] = '\0';
    }
    free(text);
    return length;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char *text = read_file(path);
    const char *eol;
    struct place place;
    FILE *file;
    int written;
    if (!text || !(file = fopen(path, "wb")))
    {
        free(text);
        return 0;
    }
    eol = strstr(text, "\r\n") ? "\r\n" : "\n";
    find(text, section, key, &place);
    if (place.line)
    {
        fwrite(text, 1, place.line - text, file);
        fprintf(file, "%s=%s%s", key, value, place.line_end);
    }
    else
    {
        const char *at = place.section_end ? place.section_end : text + strlen(text);
        fwrite(text, 1, at - text, file);
        if (at > text && at[-1] != '\n')
            fputs(eol, file);
        if (!place.section_end)
            fprintf(file, "[%s]%s", section, eol);
        fprintf(file, "%s=%s%s%s", key, value, eol, at);
    }
    written = fclose(file) == 0;
    free(text);
    return written;
}
