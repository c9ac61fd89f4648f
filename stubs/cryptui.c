/*
 * Stand-in for Windows' CryptUI.dll (CryptUIDlgViewCertificate), which does not exist here.
 * It shows no dialog: it prints one line telling what the dialog would show, and returns.
 */
#include <stdio.h>
#include <stdint.h>

typedef struct {
	int dwSize;
	void *hwndParent;
	int dwFlags;
	const uint16_t *szTitle;
	void *pCertContext;
} CRYPTUI_VIEWCERTIFICATE_STRUCT;

static void print_utf8(const uint16_t *s)
{
	for (; s && *s; s++) {
		unsigned c = *s;
		if (c < 0x80)
			putchar(c);
		else if (c < 0x800)
			printf("%c%c", 0xC0 | c >> 6, 0x80 | (c & 0x3F));
		else
			printf("%c%c%c", 0xE0 | c >> 12, 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
	}
}

int CryptUIDlgViewCertificate(CRYPTUI_VIEWCERTIFICATE_STRUCT *info, int *pfPropertiesChanged)
{
	printf("CryptUIDlgViewCertificate: title \"");
	print_utf8(info->szTitle);
	printf("\", flags 0x%x, certificate %s\n", info->dwFlags, info->pCertContext ? "handed in" : "missing");
	fflush(stdout);
	*pfPropertiesChanged = 0;
	return 1;
}
