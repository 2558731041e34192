/*
 * A stand-in for Windows' kernel32 profile functions, used under Mono only: IniFile calls
 * GetPrivateProfileStringW and WritePrivateProfileStringW, which Mono does not have. Mono loads
 * this library in place of kernel32.dll through VelviVex.dll.config.
 *
 * Files are INI files in UTF-8: "[section]" lines and "key=value" lines. Section and key names
 * match without regard to case, and spaces around names and values are trimmed. Strings from and
 * to the caller are null-terminated UTF-16. errno is left 0 on success and 2 (ERROR_FILE_NOT_FOUND)
 * when the file read does not exist; Mono hands it to Marshal.GetLastWin32Error.
 */
#include <ctype.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t WCHAR;

/* An INI file's lines, without their line ends. */
typedef struct
{
	char **lines;
	size_t count;
	int bom;
} IniText;

/* A growing UTF-8 string list: each string followed by a null. */
typedef struct
{
	char *text;
	size_t length;
} NameList;

static char *ToUtf8(const WCHAR *s)
{
	size_t n = 0, i = 0;
	char *out, *p;
	if (s == NULL)
	{
		return NULL;
	}
	while (s[n] != 0)
	{
		n++;
	}
	out = p = malloc(n * 3 + 1);
	for (i = 0; i < n; i++)
	{
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
		{
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		}
		if (c < 0x80)
		{
			*p++ = (char)c;
		}
		else if (c < 0x800)
		{
			*p++ = (char)(0xC0 | (c >> 6));
			*p++ = (char)(0x80 | (c & 0x3F));
		}
		else if (c < 0x10000)
		{
			*p++ = (char)(0xE0 | (c >> 12));
			*p++ = (char)(0x80 | ((c >> 6) & 0x3F));
			*p++ = (char)(0x80 | (c & 0x3F));
		}
		else
		{
			*p++ = (char)(0xF0 | (c >> 18));
			*p++ = (char)(0x80 | ((c >> 12) & 0x3F));
			*p++ = (char)(0x80 | ((c >> 6) & 0x3F));
			*p++ = (char)(0x80 | (c & 0x3F));
		}
	}
	*p = 0;
	return out;
}

/* Convert length bytes of UTF-8 to UTF-16, writing to out when it is not NULL; returns the count
 * of UTF-16 units. */
static size_t ToUtf16(const char *s, size_t length, WCHAR *out)
{
	size_t count = 0, i = 0;
	while (i < length)
	{
		unsigned char b = (unsigned char)s[i];
		int extra = b >= 0xF0 ? 3 : b >= 0xE0 ? 2 : b >= 0xC0 ? 1 : 0;
		uint32_t c = extra == 3 ? b & 0x07 : extra == 2 ? b & 0x0F : extra == 1 ? b & 0x1F : b;
		for (i++; extra > 0 && i < length; extra--, i++)
		{
			c = (c << 6) | ((unsigned char)s[i] & 0x3F);
		}
		if (c >= 0x10000)
		{
			if (out != NULL)
			{
				out[count] = (WCHAR)(0xD800 + ((c - 0x10000) >> 10));
				out[count + 1] = (WCHAR)(0xDC00 + ((c - 0x10000) & 0x3FF));
			}
			count += 2;
		}
		else
		{
			if (out != NULL)
			{
				out[count] = (WCHAR)c;
			}
			count++;
		}
	}
	return count;
}

/* Trim spaces from both ends of the span [*start, *start + *length). */
static void Trim(const char **start, size_t *length)
{
	while (*length > 0 && isspace((unsigned char)**start))
	{
		(*start)++;
		(*length)--;
	}
	while (*length > 0 && isspace((unsigned char)(*start)[*length - 1]))
	{
		(*length)--;
	}
}

/* Compare a span with a trimmed name, without regard to case. */
static int SameName(const char *span, size_t length, const char *name)
{
	const char *n = name;
	size_t n_length = strlen(name);
	Trim(&n, &n_length);
	return length == n_length && strncasecmp(span, n, length) == 0;
}

/* Get the trimmed name of a "[section]" line; returns 0 when the line is no section line. */
static int SectionOf(const char *line, const char **name, size_t *length)
{
	const char *end;
	size_t line_length = strlen(line);
	Trim(&line, &line_length);
	if (line_length == 0 || line[0] != '[' || (end = memchr(line, ']', line_length)) == NULL)
	{
		return 0;
	}
	*name = line + 1;
	*length = (size_t)(end - line - 1);
	Trim(name, length);
	return 1;
}

/* Get the trimmed key and value of a "key=value" line; returns 0 when the line has no key. */
static int KeyOf(const char *line, const char **key, size_t *key_length, const char **value, size_t *value_length)
{
	const char *equals = strchr(line, '=');
	const char *name;
	size_t length;
	if (equals == NULL || SectionOf(line, &name, &length))
	{
		return 0;
	}
	*key = line;
	*key_length = (size_t)(equals - line);
	Trim(key, key_length);
	*value = equals + 1;
	*value_length = strlen(*value);
	Trim(value, value_length);
	return *key_length > 0;
}

/* Load a file's lines; returns -1 with errno set when the file cannot be read. */
static int Load(const char *path, IniText *ini)
{
	FILE *file = fopen(path, "rb");
	char *text, *line;
	long size;
	memset(ini, 0, sizeof(*ini));
	if (file == NULL)
	{
		return -1;
	}
	fseek(file, 0, SEEK_END);
	size = ftell(file);
	fseek(file, 0, SEEK_SET);
	text = malloc((size_t)size + 1);
	size = (long)fread(text, 1, (size_t)size, file);
	fclose(file);
	text[size] = 0;
	line = text;
	if (size >= 3 && memcmp(text, "\xEF\xBB\xBF", 3) == 0)
	{
		ini->bom = 1;
		line += 3;
	}
	ini->lines = malloc(sizeof(char *) * ((size_t)size + 2));
	while (*line != 0)
	{
		char *end = strchr(line, '\n');
		size_t length = end != NULL ? (size_t)(end - line) : strlen(line);
		if (length > 0 && line[length - 1] == '\r')
		{
			length--;
		}
		ini->lines[ini->count] = strndup(line, length);
		ini->count++;
		line = end != NULL ? end + 1 : line + length;
	}
	free(text);
	return 0;
}

static int Save(const char *path, const IniText *ini)
{
	FILE *file = fopen(path, "wb");
	size_t i;
	if (file == NULL)
	{
		return -1;
	}
	if (ini->bom)
	{
		fputs("\xEF\xBB\xBF", file);
	}
	for (i = 0; i < ini->count; i++)
	{
		fprintf(file, "%s\n", ini->lines[i]);
	}
	return fclose(file);
}

static void Free(IniText *ini)
{
	size_t i;
	for (i = 0; i < ini->count; i++)
	{
		free(ini->lines[i]);
	}
	free(ini->lines);
}

/* Find the first section with the given name: its header line and the line after its last. */
static int FindSection(const IniText *ini, const char *section, size_t *header, size_t *end)
{
	const char *name;
	size_t length, i;
	for (i = 0; i < ini->count; i++)
	{
		if (SectionOf(ini->lines[i], &name, &length) && SameName(name, length, section))
		{
			*header = i;
			for (*end = i + 1; *end < ini->count && !SectionOf(ini->lines[*end], &name, &length); (*end)++)
			{
			}
			return 1;
		}
	}
	return 0;
}

static void AddName(NameList *list, const char *name, size_t length)
{
	list->text = realloc(list->text, list->length + length + 1);
	memcpy(list->text + list->length, name, length);
	list->length += length;
	list->text[list->length++] = 0;
}

/* Copy one string, cut to size - 1 characters; returns the count copied. */
static uint32_t CopyValue(WCHAR *buffer, uint32_t size, const char *value, size_t length)
{
	size_t count = ToUtf16(value, length, NULL);
	WCHAR *all = malloc((count + 1) * sizeof(WCHAR));
	if (size == 0)
	{
		free(all);
		return 0;
	}
	ToUtf16(value, length, all);
	if (count > size - 1)
	{
		count = size - 1;
	}
	memcpy(buffer, all, count * sizeof(WCHAR));
	buffer[count] = 0;
	free(all);
	return (uint32_t)count;
}

/* Copy a list of null-terminated strings ended by a second null; when it does not fit, it is cut
 * and size - 2 is returned. */
static uint32_t CopyList(WCHAR *buffer, uint32_t size, const NameList *list)
{
	size_t count = ToUtf16(list->text, list->length, NULL);
	WCHAR *all = malloc((count + 1) * sizeof(WCHAR));
	if (size < 2)
	{
		free(all);
		return 0;
	}
	ToUtf16(list->text, list->length, all);
	if (count + 1 > size)
	{
		memcpy(buffer, all, (size - 2) * sizeof(WCHAR));
		buffer[size - 2] = 0;
		buffer[size - 1] = 0;
		free(all);
		return size - 2;
	}
	memcpy(buffer, all, count * sizeof(WCHAR));
	buffer[count] = 0;
	if (count == 0)
	{
		buffer[1] = 0;
	}
	free(all);
	return (uint32_t)count;
}

uint32_t GetPrivateProfileStringW(const WCHAR *section_name, const WCHAR *key_name, const WCHAR *default_value,
                                  WCHAR *buffer, uint32_t size, const WCHAR *file_path)
{
	char *path = ToUtf8(file_path), *section = ToUtf8(section_name), *key = ToUtf8(key_name);
	char *fallback = ToUtf8(default_value);
	const char *name, *value = fallback != NULL ? fallback : "";
	size_t length, value_length = strlen(value), header, end, i;
	const char *key_span, *value_span;
	size_t key_length, span_length;
	NameList list = { NULL, 0 };
	IniText ini;
	int missing = Load(path, &ini) != 0 && errno == ENOENT;
	uint32_t result;

	if (section == NULL)
	{
		for (i = 0; i < ini.count; i++)
		{
			if (SectionOf(ini.lines[i], &name, &length))
			{
				AddName(&list, name, length);
			}
		}
	}
	else if (FindSection(&ini, section, &header, &end))
	{
		for (i = header + 1; i < end; i++)
		{
			if (!KeyOf(ini.lines[i], &key_span, &key_length, &value_span, &span_length))
			{
				continue;
			}
			if (key == NULL)
			{
				AddName(&list, key_span, key_length);
			}
			else if (SameName(key_span, key_length, key))
			{
				value = value_span;
				value_length = span_length;
				break;
			}
		}
	}

	result = (section == NULL || key == NULL) ? CopyList(buffer, size, &list)
	                                          : CopyValue(buffer, size, value, value_length);
	Free(&ini);
	free(list.text);
	free(path);
	free(section);
	free(key);
	free(fallback);
	errno = missing ? ENOENT : 0;
	return result;
}

int32_t WritePrivateProfileStringW(const WCHAR *section_name, const WCHAR *key_name, const WCHAR *value_text,
                                   const WCHAR *file_path)
{
	char *path = ToUtf8(file_path), *section = ToUtf8(section_name), *key = ToUtf8(key_name);
	char *value = ToUtf8(value_text), *line = NULL;
	const char *key_span, *value_span;
	size_t key_length, value_length, header = 0, end = 0, i, found;
	int has_section, result, error;
	IniText ini;

	if (Load(path, &ini) != 0 && errno != ENOENT)
	{
		error = errno;
		free(path);
		free(section);
		free(key);
		free(value);
		errno = error;
		return 0;
	}
	ini.lines = realloc(ini.lines, sizeof(char *) * (ini.count + 2));
	has_section = FindSection(&ini, section, &header, &end);
	if (has_section && key == NULL)
	{
		/* Delete the whole section. */
		for (i = header; i < end; i++)
		{
			free(ini.lines[i]);
		}
		memmove(ini.lines + header, ini.lines + end, sizeof(char *) * (ini.count - end));
		ini.count -= end - header;
	}
	else if (key != NULL)
	{
		found = 0;
		for (i = header + 1; has_section && i < end && !found; i++)
		{
			if (KeyOf(ini.lines[i], &key_span, &key_length, &value_span, &value_length) &&
			    SameName(key_span, key_length, key))
			{
				found = i;
			}
		}
		if (value != NULL)
		{
			line = malloc(strlen(key) + strlen(value) + 2);
			sprintf(line, "%s=%s", key, value);
		}
		if (found && value != NULL)
		{
			free(ini.lines[found]);
			ini.lines[found] = line;
		}
		else if (found)
		{
			free(ini.lines[found]);
			memmove(ini.lines + found, ini.lines + found + 1, sizeof(char *) * (ini.count - found - 1));
			ini.count--;
		}
		else if (value != NULL)
		{
			if (!has_section)
			{
				header = ini.count;
				end = header + 1;
				ini.lines[ini.count] = malloc(strlen(section) + 3);
				sprintf(ini.lines[ini.count++], "[%s]", section);
			}
			/* Add the key after the section's last line that is not blank. */
			while (end > header + 1 && strspn(ini.lines[end - 1], " \t") == strlen(ini.lines[end - 1]))
			{
				end--;
			}
			memmove(ini.lines + end + 1, ini.lines + end, sizeof(char *) * (ini.count - end));
			ini.lines[end] = line;
			ini.count++;
		}
	}

	result = Save(path, &ini);
	error = errno;
	Free(&ini);
	free(path);
	free(section);
	free(key);
	free(value);
	errno = result == 0 ? 0 : error;
	return result == 0;
}
