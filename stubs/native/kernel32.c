/* Stand-in for kernel32's GetPrivateProfileString, the INI reader, for the FixStudioToolbar stand-ins: the
   value of the key in that section (names matched without case, whitespace trimmed), else the default; copied
   as Windows does, cut to size - 1 characters, and its length returned. Built with gcc -shared -fPIC. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
	char *e;
	while (isspace((unsigned char)*s))
		s++;
	e = s + strlen(s);
	while (e > s && isspace((unsigned char)e[-1]))
		*--e = '\0';
	return s;
}

static unsigned int copy_out(const char *value, char *buf, unsigned int size)
{
	size_t len = strlen(value);
	if (!buf || size == 0)
		return 0;
	if (len > size - 1)
		len = size - 1;
	memcpy(buf, value, len);
	buf[len] = '\0';
	return (unsigned int)len;
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buf, unsigned int size, const char *file)
{
	char line[4096], *s, *eq, *end;
	int in_section = 0;
	FILE *f = section && key && file ? fopen(file, "r") : NULL;
	if (f)
	{
		while (fgets(line, sizeof line, f))
		{
			s = trim(line);
			if (*s == ';' || *s == '\0')
				continue;
			if (*s == '[')
			{
				if ((end = strchr(s, ']')) != NULL)
					*end = '\0';
				in_section = strcasecmp(trim(s + 1), section) == 0;
			}
			else if (in_section && (eq = strchr(s, '=')) != NULL)
			{
				*eq = '\0';
				if (strcasecmp(trim(s), key) == 0)
				{
					unsigned int n = copy_out(trim(eq + 1), buf, size);
					fclose(f);
					return n;
				}
			}
		}
		fclose(f);
	}
	return copy_out(def ? def : "", buf, size);
}
