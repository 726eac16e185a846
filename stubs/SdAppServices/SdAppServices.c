/*
 * Stand-in for the maker's native SdAppServices library, which can't be had here; built as
 * SdAppServices_x64.dll by SdAppServices.targets. Written from src/SdAppServicesInterop.cs alone.
 * Its state lives in this process; its package file is the dlo_sas folder beside it; its licence
 * server always refuses; it opens no browser, and the file that the Update property names stands
 * in for the update server.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <netdb.h>
#include <poll.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

enum { Success, InvalidArgument, OutOfMemroryError, InitFailed, NotInitialized, NoMoreProperties, BufferToSmall,
	UnknownError, NoData, TimedOut, NoMoreRequest, NotFound, NoMoreData, ActivationStatusCode };
static const char *result_names[] = { "Success", "InvalidArgument", "OutOfMemroryError", "InitFailed", "NotInitialized",
	"NoMoreProperties", "BufferToSmall", "UnknownError", "NoData", "TimedOut", "NoMoreRequest", "NotFound", "NoMoreData",
	"ActivationStatusCode" };

/* Each export is named by its ordinal, the entry point the interop's DllImport gives. */
#define EXPORT(ordinal, name, args) int name args __asm__("\"#" #ordinal "\""); int name args
#define NEEDS_INIT if (!initialized) return NotInitialized

typedef struct { char url[2048]; int type, width, height, timeoutSeconds, titleBarHeight; unsigned char alwaysOnTop; } UiDefinition;
typedef void (*LicenseChanged)(void *context);
typedef void (*DownloadProgress)(void *context, int complete, size_t downloaded, size_t totalBytes);
typedef struct { char *key, *value; } Pair;
typedef struct { Pair *items; int count; } List;

static int initialized, product_id, schedule_flags, property_index, product_index;
static unsigned options_set, options_on;
static char *product_name, *company_name, *product_version, *email, *password, *trial_email, *user_name;
static char *error_message, *log_path, *downloaded;
static List properties, products, cache;
static struct { LicenseChanged callback; void *context; } *callbacks;
static int callback_count;

static int empty(const char *s) { return !s || !*s; }

static void set_str(char **target, const char *value)
{
	free(*target);
	*target = value ? strdup(value) : NULL;
}

/* The setters of a stored value that can't be empty. */
static int store(char **target, const char *value)
{
	NEEDS_INIT;
	if (empty(value))
		return InvalidArgument;
	set_str(target, value);
	return Success;
}

static char *format(const char *fmt, ...)
{
	char *s;
	va_list args;
	va_start(args, fmt);
	if (vasprintf(&s, fmt, args) < 0)
		s = NULL;
	va_end(args);
	return s;
}

static void list_clear(List *list)
{
	for (int i = 0; i < list->count; i++)
	{
		free(list->items[i].key);
		free(list->items[i].value);
	}
	free(list->items);
	list->items = NULL;
	list->count = 0;
}

static const char *list_get(const List *list, const char *key)
{
	for (int i = 0; i < list->count; i++)
		if (!strcmp(list->items[i].key, key))
			return list->items[i].value;
	return NULL;
}

static void list_add(List *list, const char *key, const char *value, int replace)
{
	for (int i = 0; replace && i < list->count; i++)
		if (!strcmp(list->items[i].key, key))
		{
			set_str(&list->items[i].value, value);
			return;
		}
	list->items = realloc(list->items, (list->count + 1) * sizeof(Pair));
	list->items[list->count].key = strdup(key);
	list->items[list->count++].value = strdup(value);
}

/* Adds the key=value lines of a file; 0 when it can't be opened. */
static int list_read(List *list, const char *path)
{
	FILE *f = fopen(path, "r");
	char *line = NULL, *eq;
	size_t capacity = 0;
	ssize_t n;
	if (!f)
		return 0;
	while ((n = getline(&line, &capacity, f)) > 0)
	{
		while (n && (line[n - 1] == '\n' || line[n - 1] == '\r'))
			line[--n] = 0;
		if ((eq = strchr(line, '=')))
		{
			*eq = 0;
			list_add(list, line, eq + 1, 0);
		}
	}
	free(line);
	fclose(f);
	return 1;
}

/* dlo_sas/[lang/]file in the folder of this library. */
static char *package_path(const char *lang, const char *file)
{
	Dl_info info;
	dladdr((void *)package_path, &info);
	const char *slash = strrchr(info.dli_fname, '/');
	int folder = slash ? (int)(slash - info.dli_fname + 1) : 0;
	return lang ? format("%.*sdlo_sas/%.2s/%s", folder, info.dli_fname, lang, file)
		: format("%.*sdlo_sas/%s", folder, info.dli_fname, file);
}

static void load_properties(void)
{
	char id[16];
	char *path = package_path(NULL, "properties");
	snprintf(id, sizeof id, "%d", product_id);
	list_clear(&properties);
	list_add(&properties, "ProductId", id, 0);
	list_add(&properties, "ProductName", product_name, 0);
	list_add(&properties, "CompanyName", company_name, 0);
	list_add(&properties, "ProductVersion", product_version, 0);
	list_read(&properties, path);
	free(path);
}

/* A property's value, good until the properties are read again. */
static const char *property(const char *key)
{
	load_properties();
	return list_get(&properties, key);
}

static const char *server(void)
{
	const char *s = property("Server");
	return s ? s : "http://localhost/";
}

static void load_products(void)
{
	char *path = package_path(NULL, "products");
	list_clear(&products);
	list_read(&products, path);
	free(path);
}

/* The string getters' protocol: the bytes needed and BufferToSmall when the text and its NUL don't fit. */
static int put(const char *s, char *buffer, size_t *size)
{
	size_t n;
	if (!buffer || !size)
		return InvalidArgument;
	n = strlen(s) + 1;
	if (n > *size)
	{
		*size = n;
		return BufferToSmall;
	}
	memcpy(buffer, s, n);
	*size = n;
	return Success;
}

static int put_stored(const char *s, char *buffer, size_t *size)
{
	return s ? put(s, buffer, size) : NoData;
}

static int put_two(const char *a, char *bufferA, size_t *sizeA, const char *b, char *bufferB, size_t *sizeB)
{
	if (!bufferA || !sizeA || !bufferB || !sizeB)
		return InvalidArgument;
	if (strlen(a) + 1 > *sizeA || strlen(b) + 1 > *sizeB)
	{
		*sizeA = strlen(a) + 1;
		*sizeB = strlen(b) + 1;
		return BufferToSmall;
	}
	put(a, bufferA, sizeA);
	return put(b, bufferB, sizeB);
}

static int put_format(char *s, char *buffer, size_t *size)
{
	int result = put(s, buffer, size);
	free(s);
	return result;
}

/* One line in the file log, if AddFileLog named one: the call, its email or URL, and its result. */
static int logged(const char *call, const char *subject, int result)
{
	FILE *f = log_path ? fopen(log_path, "a") : NULL;
	if (f)
	{
		fprintf(f, "%s %s %s\n", call, empty(subject) ? "-" : subject, result_names[result]);
		fclose(f);
	}
	return result;
}

static void license_changed(void)
{
	for (int i = 0; i < callback_count; i++)
		callbacks[i].callback(callbacks[i].context);
}

/* The licence server stand-in refuses every activation. */
static int refuse(const char *call, const char *address)
{
	free(error_message);
	error_message = format("%s for %s was refused: the licence server stand-in refuses every activation.", call,
		empty(address) ? "no email" : address);
	return logged(call, address, ActivationStatusCode);
}

static int read_file(const char *path, unsigned int offset, void *data, size_t *length)
{
	FILE *f = fopen(path, "rb");
	size_t available = 0;
	long size;
	if (!f)
		return NotFound;
	fseek(f, 0, SEEK_END);
	size = ftell(f);
	if (size > (long)offset)
		available = size - offset;
	if (data)
	{
		if (available > *length)
			available = *length;
		fseek(f, offset, SEEK_SET);
		available = fread(data, 1, available, f);
	}
	*length = available;
	fclose(f);
	return Success;
}

static int write_request(const char *filename, const char *address, const char *serial)
{
	FILE *f = fopen(filename, "w");
	if (!f)
		return InvalidArgument;
	fprintf(f, "ProductId=%d\nProductName=%s\nProductVersion=%s\nEmail=%s\n", product_id, product_name, product_version,
		address);
	if (serial)
		fprintf(f, "Serial=%s\n", serial);
	return fclose(f) ? InvalidArgument : Success;
}

static int can_connect(const char *host, const char *port)
{
	struct addrinfo hints = { 0 }, *list, *a;
	int connected = 0;
	hints.ai_socktype = SOCK_STREAM;
	if (getaddrinfo(host, port, &hints, &list))
		return 0;
	for (a = list; a && !connected; a = a->ai_next)
	{
		int fd = socket(a->ai_family, a->ai_socktype | SOCK_NONBLOCK, a->ai_protocol), error = 0;
		socklen_t length = sizeof error;
		struct pollfd p = { fd, POLLOUT, 0 };
		if (fd < 0)
			continue;
		if (!connect(fd, a->ai_addr, a->ai_addrlen))
			connected = 1;
		else if (errno == EINPROGRESS)
			connected = poll(&p, 1, 1000) == 1 && !getsockopt(fd, SOL_SOCKET, SO_ERROR, &error, &length) && !error;
		close(fd);
	}
	freeaddrinfo(list);
	return connected;
}

/* The value of name in a key's query, NULL when the query doesn't give it. */
static const char *query_value(const char *query, const char *name)
{
	size_t n = strlen(name);
	for (; query; query = strchr(query, '&') ? strchr(query, '&') + 1 : NULL)
		if (!strncmp(query, name, n) && query[n] == '=')
			return query + n + 1;
	return NULL;
}

static int query_int(const char *query, const char *name)
{
	const char *value = query_value(query, name);
	return value ? atoi(value) : 0;
}

static int show(const char *call, const char *ui)
{
	NEEDS_INIT;
	return logged(call, ui, empty(ui) ? InvalidArgument : Success);
}

/* Start */

EXPORT(1, Initialize, (int prodId, const char *prodName, const char *companyName, const char *productVersion))
{
	if (prodId <= 0 || empty(prodName) || empty(companyName) || empty(productVersion))
		return InvalidArgument;
	product_id = prodId;
	set_str(&product_name, prodName);
	set_str(&company_name, companyName);
	set_str(&product_version, productVersion);
	initialized = 1;
	return Success;
}

EXPORT(2, StartScheduler, (int flags))
{
	NEEDS_INIT;
	schedule_flags = flags;
	license_changed();
	return Success;
}

EXPORT(14, StopScheduler, (void))
{
	NEEDS_INIT;
	return Success;
}

/* Properties */

EXPORT(3, GetProperty, (const char *key, char *value, size_t *valueSize))
{
	NEEDS_INIT;
	if (empty(key))
		return InvalidArgument;
	const char *found = property(key);
	return found ? put(found, value, valueSize) : NotFound;
}

EXPORT(5, GetNextProperty, (char *key, size_t *keySize, char *value, size_t *valueSize))
{
	int result;
	NEEDS_INIT;
	load_properties();
	if (property_index >= properties.count)
		return NoMoreProperties;
	result = put_two(properties.items[property_index].key, key, keySize, properties.items[property_index].value, value,
		valueSize);
	if (result == Success)
		property_index++;
	return result;
}

EXPORT(4, GetFirstProperty, (char *key, size_t *keySize, char *value, size_t *valueSize))
{
	NEEDS_INIT;
	property_index = 0;
	return GetNextProperty(key, keySize, value, valueSize);
}

/* Stored values */

EXPORT(16, SetCacheValue, (const char *key, const char *value))
{
	NEEDS_INIT;
	if (empty(key) || !value)
		return InvalidArgument;
	list_add(&cache, key, value, 1);
	return Success;
}

EXPORT(17, GetCacheValue, (const char *key, char *value, size_t *valueSize))
{
	NEEDS_INIT;
	if (empty(key))
		return InvalidArgument;
	return put_stored(list_get(&cache, key), value, valueSize);
}

EXPORT(10, SetStoredCredentials, (const char *address, const char *secret))
{
	NEEDS_INIT;
	set_str(&email, address);
	set_str(&password, secret);
	return Success;
}

EXPORT(11, GetStoredCredentials, (char *address, size_t *addressSize, char *secret, size_t *secretSize))
{
	NEEDS_INIT;
	return put_two(email ? email : "", address, addressSize, password ? password : "", secret, secretSize);
}

EXPORT(32, SetStoredTrialEmail, (const char *address))
{
	return store(&trial_email, address);
}

EXPORT(15, GetStoredTrialEmail, (char *address, size_t *addressSize))
{
	NEEDS_INIT;
	return put_stored(trial_email, address, addressSize);
}

EXPORT(58, SetAccountUserName, (const char *userName))
{
	return store(&user_name, userName);
}

EXPORT(57, GetAccountUserName, (char *userName, size_t *userNameSize))
{
	NEEDS_INIT;
	return put_stored(user_name, userName, userNameSize);
}

EXPORT(12, SetUserOption, (unsigned int flags, int option))
{
	NEEDS_INIT;
	options_set |= flags;
	options_on = option ? options_on | flags : options_on & ~flags;
	return Success;
}

/* A flag never set reads true; several flags read true only when all are on. */
EXPORT(13, GetUserOption, (unsigned int flags, int *option))
{
	NEEDS_INIT;
	if (!option)
		return InvalidArgument;
	*option = ((options_on | ~options_set) & flags) == flags;
	return Success;
}

EXPORT(33, DeactivateLocalMachine, (void))
{
	NEEDS_INIT;
	list_clear(&cache);
	set_str(&email, NULL);
	set_str(&password, NULL);
	set_str(&trial_email, NULL);
	set_str(&user_name, NULL);
	options_set = options_on = 0;
	license_changed();
	return Success;
}

/* Package, products and information */

EXPORT(8, ReadPackageFile, (const char *fileName, unsigned int offset, void *data, size_t *length))
{
	int result;
	NEEDS_INIT;
	if (empty(fileName) || !length)
		return InvalidArgument;
	char *path = package_path(NULL, fileName);
	result = read_file(path, offset, data, length);
	free(path);
	return result;
}

/* Tries dlo_sas/<lang>/<fileName> first, lang being the first two letters of LANG. */
EXPORT(37, ReadPackageFileLocalized, (const char *fileName, unsigned int offset, void *data, size_t *length))
{
	int result = NotFound;
	const char *lang = getenv("LANG");
	NEEDS_INIT;
	if (empty(fileName) || !length)
		return InvalidArgument;
	if (lang && strlen(lang) >= 2)
	{
		char *path = package_path(lang, fileName);
		result = read_file(path, offset, data, length);
		free(path);
	}
	return result == NotFound ? ReadPackageFile(fileName, offset, data, length) : result;
}

EXPORT(27, GetProductDescription, (int productId, char *description, size_t *descriptionSize))
{
	char id[16];
	NEEDS_INIT;
	load_products();
	snprintf(id, sizeof id, "%d", productId);
	const char *found = list_get(&products, id);
	return found ? put(found, description, descriptionSize) : NotFound;
}

EXPORT(29, GetNextProductDescription, (int *productId, char *description, size_t *descriptionSize))
{
	int result;
	NEEDS_INIT;
	if (!productId)
		return InvalidArgument;
	load_products();
	if (product_index >= products.count)
		return NoMoreData;
	result = put(products.items[product_index].value, description, descriptionSize);
	if (result == Success)
		*productId = atoi(products.items[product_index++].key);
	return result;
}

/* NotFound when there are no products at all. */
EXPORT(28, GetFirstProductDescription, (int *productId, char *description, size_t *descriptionSize))
{
	NEEDS_INIT;
	product_index = 0;
	int result = GetNextProductDescription(productId, description, descriptionSize);
	return result == NoMoreData ? NotFound : result;
}

EXPORT(18, DetectConnection, (int *connected))
{
	char host[256], port[16] = "80";
	NEEDS_INIT;
	if (!connected)
		return InvalidArgument;
	const char *s = server(), *start = strstr(s, "://");
	start = start ? start + 3 : s;
	size_t n = strcspn(start, ":/");
	snprintf(host, sizeof host, "%.*s", (int)n, start);
	if (start[n] == ':')
		snprintf(port, sizeof port, "%.*s", (int)strcspn(start + n + 1, "/"), start + n + 1);
	*connected = can_connect(host, port);
	return Success;
}

EXPORT(45, GetAffiliate, (char *affiliate, size_t *affiliateSize))
{
	NEEDS_INIT;
	return put_stored(property("Affiliate"), affiliate, affiliateSize);
}

EXPORT(46, GetSASVersion, (char *version, size_t *versionSize))
{
	NEEDS_INIT;
	return put("0.1.0-stand-in", version, versionSize);
}

EXPORT(53, GetSurveyUrl, (char *url, size_t *urlSize))
{
	NEEDS_INIT;
	return put_format(format("%ssurvey?product=%s&version=%s", server(), product_name, product_version), url, urlSize);
}

EXPORT(56, GetSignatureLocation, (char *path, size_t *pathSize))
{
	const char *home = getenv("HOME");
	NEEDS_INIT;
	return put_format(format("%s/Documents/%s/Signatures", home ? home : "", company_name), path, pathSize);
}

/* Licence */

EXPORT(31, SetLicenseChangeCallback, (LicenseChanged callback, void *context))
{
	NEEDS_INIT;
	if (!callback)
		return InvalidArgument;
	callbacks = realloc(callbacks, (callback_count + 1) * sizeof *callbacks);
	callbacks[callback_count].callback = callback;
	callbacks[callback_count++].context = context;
	return Success;
}

/* StartTrial and ActivateAccount keep their email as the stored trial email, then are refused. */
static int keep_and_refuse(const char *call, const char *address)
{
	NEEDS_INIT;
	if (empty(address))
		return logged(call, address, InvalidArgument);
	set_str(&trial_email, address);
	return refuse(call, address);
}

EXPORT(19, StartTrial, (const char *address))
{
	return keep_and_refuse("StartTrial", address);
}

EXPORT(20, ActivateAccount, (const char *address, const char *secret))
{
	return keep_and_refuse("ActivateAccount", address);
}

EXPORT(21, ActivateSerial, (const char *address, const char *serial))
{
	NEEDS_INIT;
	if (empty(address) || empty(serial))
		return logged("ActivateSerial", address, InvalidArgument);
	return refuse("ActivateSerial", address);
}

EXPORT(24, OfflineActivate, (const char *filename))
{
	List request = { 0 };
	int result;
	NEEDS_INIT;
	if (empty(filename))
		return logged("OfflineActivate", filename, InvalidArgument);
	if (list_read(&request, filename))
		result = refuse("OfflineActivate", list_get(&request, "Email"));
	else
		result = logged("OfflineActivate", filename, NotFound);
	list_clear(&request);
	return result;
}

EXPORT(9, VerifyActivation, (void *request, size_t featureCount))
{
	int result;
	NEEDS_INIT;
	if (!request)
		return logged("VerifyActivation", trial_email, InvalidArgument);
	result = refuse("VerifyActivation", trial_email);
	license_changed();
	return result;
}

EXPORT(41, ValidateLicense, (void))
{
	NEEDS_INIT;
	return refuse("ValidateLicense", trial_email);
}

EXPORT(47, DeactivateRegistration, (const char *address, const char *serial, const char *secret))
{
	NEEDS_INIT;
	if (empty(address) || empty(serial))
		return logged("DeactivateRegistration", address, InvalidArgument);
	return refuse("DeactivateRegistration", address);
}

EXPORT(22, SaveOfflineAccountActivationFile, (const char *address, const char *secret, const char *filename))
{
	NEEDS_INIT;
	if (empty(address) || empty(secret) || empty(filename))
		return logged("SaveOfflineAccountActivationFile", address, InvalidArgument);
	return logged("SaveOfflineAccountActivationFile", address, write_request(filename, address, NULL));
}

EXPORT(23, SaveOfflineSerialActivationFile, (const char *address, const char *serial, const char *filename))
{
	NEEDS_INIT;
	if (empty(address) || empty(serial) || empty(filename))
		return logged("SaveOfflineSerialActivationFile", address, InvalidArgument);
	return logged("SaveOfflineSerialActivationFile", address, write_request(filename, address, serial));
}

/* Nothing is ever activated here, so there is no activation to describe. */
EXPORT(59, GetActivationType, (char *activationType, size_t *activationTypeSize))
{
	NEEDS_INIT;
	return NoData;
}

EXPORT(61, GetActivationInfo, (int *activationId, int *autoRenew))
{
	NEEDS_INIT;
	return NoData;
}

EXPORT(30, GetTimestamp, (int productId, int type, long long *time))
{
	NEEDS_INIT;
	return NoData;
}

/* The product id and an FNV-1a hash of the stored trial email. */
EXPORT(34, GetTrialRequestToken, (char *token, size_t *tokenSize))
{
	unsigned int hash = 2166136261u;
	NEEDS_INIT;
	if (!trial_email)
		return NoData;
	for (const char *c = trial_email; *c; c++)
		hash = (hash ^ (unsigned char)*c) * 16777619u;
	return put_format(format("%d-%08x", product_id, hash), token, tokenSize);
}

EXPORT(35, GetCustomErrorMessage, (char *message, size_t *messageSize))
{
	NEEDS_INIT;
	return put_stored(error_message, message, messageSize);
}

EXPORT(26, AddFileLog, (const char *filename))
{
	FILE *f;
	NEEDS_INIT;
	if (empty(filename) || !(f = fopen(filename, "a")))
		return InvalidArgument;
	fclose(f);
	set_str(&log_path, filename);
	return Success;
}

/* UI: no browser here, so showing only logs the URL. */

EXPORT(7, GetUiDefinition, (const char *key, UiDefinition *uiDef))
{
	NEEDS_INIT;
	if (empty(key) || !uiDef)
		return InvalidArgument;
	char *path = strdup(key + (key[0] == '<')), *query;
	size_t n = strlen(path);
	if (key[0] == '<' && n && path[n - 1] == '>')
		path[n - 1] = 0;
	if ((query = strchr(path, '?')))
		*query++ = 0;
	const char *type = query_value(query, "type");
	memset(uiDef, 0, sizeof *uiDef);
	snprintf(uiDef->url, sizeof uiDef->url, "%s%s", server(), path);
	uiDef->type = type && !strncmp(type, "hosted", 6);
	uiDef->width = query_int(query, "width");
	uiDef->height = query_int(query, "height");
	uiDef->timeoutSeconds = query_int(query, "timeoutSeconds");
	uiDef->titleBarHeight = query_int(query, "titleBarHeight");
	uiDef->alwaysOnTop = query_int(query, "alwaysOnTop") != 0;
	free(path);
	return Success;
}

EXPORT(6, ShowUi, (const char *ui))
{
	return show("ShowUi", ui);
}

EXPORT(40, ShowUiAsync, (const char *ui))
{
	return show("ShowUiAsync", ui);
}

EXPORT(42, ShowHostedUi, (const char *ui, void *owner))
{
	return show("ShowHostedUi", ui);
}

/* Updates: the file that the Update property names is the update offered. */

EXPORT(50, ManualUpdateCheck, (void *owner))
{
	NEEDS_INIT;
	const char *update = property("Update");
	return logged("ManualUpdateCheck", update, update && !access(update, R_OK) ? Success : NoData);
}

EXPORT(48, DownloadUpdate, (DownloadProgress callback, void *context))
{
	char piece[4096];
	size_t copied = 0, total, n;
	NEEDS_INIT;
	const char *update = property("Update"), *temp = getenv("TMPDIR");
	FILE *in = update ? fopen(update, "rb") : NULL, *out;
	if (!in)
		return logged("DownloadUpdate", update, NoData);
	char *path = format("%s/SdAppServicesUpdateXXXXXX", temp ? temp : "/tmp");
	int fd = mkstemp(path);
	if (fd < 0 || !(out = fdopen(fd, "wb")))
	{
		fclose(in);
		free(path);
		return logged("DownloadUpdate", update, UnknownError);
	}
	fseek(in, 0, SEEK_END);
	total = ftell(in);
	rewind(in);
	while ((n = fread(piece, 1, sizeof piece, in)) > 0)
	{
		fwrite(piece, 1, n, out);
		copied += n;
		if (callback)
			callback(context, 0, copied, total);
	}
	fclose(in);
	fclose(out);
	if (callback)
		callback(context, 1, total, total);
	free(downloaded);
	downloaded = path;
	return logged("DownloadUpdate", update, Success);
}

EXPORT(49, InstallUpdate, (void))
{
	NEEDS_INIT;
	return logged("InstallUpdate", downloaded, downloaded ? Success : NoData);
}
