/*
 * Stand-in for the token vendor's library unblockuserpin.dll, for machines without the device: it
 * simulates one hardware token in a smart-card reader, with just the functions SPTokenFunc declares.
 * The token is one line of text in the file named by UUP_TOKEN, read on each call and written back
 * after a change: serial number (16 hex digits), user PIN, admin PIN, config PIN, user PIN tries,
 * admin PIN tries, free-format flag (0 or 1). Without the file it is the factory token
 * "0123456789ABCDEF 12345678 87654321 00000000 10 10 0"; without UUP_TOKEN nothing is kept.
 * The messages are built as code page 1251 (gcc -fexec-charset=CP1251), as the caller decodes them.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define UUP_OK 0
#define UUP_ERR 255
#define UUP_TRIES 10
#define PIN_SIZE 64

static struct
{
	unsigned char sn[8];
	char user[PIN_SIZE], admin[PIN_SIZE], config[PIN_SIZE];
	int user_count, admin_count, free_format;
} token;

static char error_text[256];

static int fail(const char *text)
{
	strcpy(error_text, text);
	return UUP_ERR;
}

static int load(const char *reader)
{
	const char *path = getenv("UUP_TOKEN");
	FILE *f;
	int i;

	if (reader == NULL || *reader == 0) return fail("Считыватель не найден.");
	memcpy(token.sn, "\x01\x23\x45\x67\x89\xAB\xCD\xEF", 8);
	strcpy(token.user, "12345678");
	strcpy(token.admin, "87654321");
	strcpy(token.config, "00000000");
	token.user_count = token.admin_count = UUP_TRIES;
	token.free_format = 0;
	if (path == NULL || (f = fopen(path, "r")) == NULL) return UUP_OK;
	for (i = 0; i < 8; i++) fscanf(f, "%2hhx", &token.sn[i]);
	fscanf(f, "%63s %63s %63s %d %d %d", token.user, token.admin, token.config,
		&token.user_count, &token.admin_count, &token.free_format);
	fclose(f);
	return UUP_OK;
}

static int save(void)
{
	const char *path = getenv("UUP_TOKEN");
	FILE *f;
	int i;

	if (path == NULL) return UUP_OK;
	if ((f = fopen(path, "w")) == NULL) return fail("Не удалось записать токен.");
	for (i = 0; i < 8; i++) fprintf(f, "%02X", token.sn[i]);
	fprintf(f, " %s %s %s %d %d %d\n", token.user, token.admin, token.config,
		token.user_count, token.admin_count, token.free_format);
	fclose(f);
	return UUP_OK;
}

static int same(const char *pin, const unsigned char *given, int size)
{
	return size == (int)strlen(pin) && memcmp(pin, given, size) == 0;
}

static int set_pin(char *pin, const unsigned char *given, int size)
{
	if (size <= 0 || size >= PIN_SIZE) return fail("Недопустимая длина пароля.");
	memcpy(pin, given, size);
	pin[size] = 0;
	return UUP_OK;
}

static int check_admin(const unsigned char *admin, int size)
{
	if (token.admin_count <= 0) return fail("Пароль Администратора заблокирован.");
	if (!same(token.admin, admin, size))
	{
		token.admin_count--;
		save();
		return fail("Неверный пароль Администратора.");
	}
	token.admin_count = UUP_TRIES;
	return UUP_OK;
}

int UUPGetTokenSN(const char *reader, unsigned char *sn)
{
	if (load(reader)) return UUP_ERR;
	memcpy(sn, token.sn, 8);
	return UUP_OK;
}

int UUPChangeUserPIN(const char *reader, const unsigned char *admin, int admin_size, const unsigned char *pin, int size)
{
	if (load(reader) || check_admin(admin, admin_size) || set_pin(token.user, pin, size)) return UUP_ERR;
	token.user_count = UUP_TRIES;
	return save();
}

int UUPUnblockUserPIN(const char *reader, const unsigned char *admin, int admin_size)
{
	if (load(reader) || check_admin(admin, admin_size)) return UUP_ERR;
	token.user_count = UUP_TRIES;
	return save();
}

int UUPChangeAdminPIN(const char *reader, const unsigned char *admin, int admin_size, const unsigned char *pin, int size)
{
	if (load(reader) || check_admin(admin, admin_size) || set_pin(token.admin, pin, size)) return UUP_ERR;
	return save();
}

int UUPGetUserCount(const char *reader)
{
	return load(reader) ? UUP_ERR : token.user_count;
}

int UUPGetAdminCount(const char *reader)
{
	return load(reader) ? UUP_ERR : token.admin_count;
}

int UUPFormatToken(const char *reader, const unsigned char *admin, int admin_size, const unsigned char *new_admin, int new_admin_size, const unsigned char *new_user, int new_user_size)
{
	if (load(reader) || (!token.free_format && check_admin(admin, admin_size))
		|| set_pin(token.admin, new_admin, new_admin_size) || set_pin(token.user, new_user, new_user_size)) return UUP_ERR;
	token.user_count = token.admin_count = UUP_TRIES;
	return save();
}

int UUPEnableFreeFormat(const char *reader, const unsigned char *config, int config_size)
{
	if (load(reader)) return UUP_ERR;
	if (!same(token.config, config, config_size)) return fail("Неверный пароль конфигурирования.");
	token.free_format = 1;
	return save();
}

void UUPGetErrorBuffer(unsigned char *buf, int *size)
{
	int length = (int)strlen(error_text);

	if (length > *size) length = *size;
	memcpy(buf, error_text, length);
	*size = length;
}
