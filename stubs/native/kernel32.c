/* Stands in for kernel32's GetPrivateProfileString for the FixStudioToolbar stand-ins; build with gcc -shared -fPIC. */
#include <ctype.h>
#include <stdio.h>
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

static unsigned int copy_out(const char *val, char *buf, unsigned int size)
{
	size_t len = strlen(val);
	if (!buf || size == 0) return 0;
	if (len > size - 1) len = size - 1;
	memcpy(buf, val, len);
	buf[len] = '\0';
	return (unsigned int)len;
}

unsigned int GetPrivateProfileString(const char *section, const char *key, const char *def,
	char *buf, unsigned int size, const char *file)
{
	char line[4096], *s, *eq, *end;
	int in_section = 0;
	FILE *f = (section && key && file) ? fopen(file, "r") : NULL;
	if (f) {
		while (fgets(line, sizeof line, f)) {
			s = trim(line);
			if (*s == ';' || *s == '#' || *s == '\0') continue;
			if (*s == '[') {
				end = strchr(s, ']');
				if (end) *end = '\0';
				in_section = strcasecmp(trim(s + 1), section) == 0;
			} else if (in_section && (eq = strchr(s, '=')) != NULL) {
				*eq = '\0';
				if (strcasecmp(trim(s), key) == 0) {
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
