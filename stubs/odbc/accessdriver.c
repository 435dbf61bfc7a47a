/*
 * Stand-in for the Microsoft Access ODBC driver, for local runs and tests on Linux.
 * The program opens "Driver={Microsoft Access Driver (*.mdb)};Dbq=<path>" through System.Data.Odbc;
 * odbcinst.ini beside this file registers this library under that name with unixODBC.
 * It hands every call on to Debian's SQLite ODBC driver (libsqlite3odbc), which it is linked
 * against, and overrides only what that driver can't take as it is:
 *   SQLDriverConnect: Dbq=<path> becomes Database=<path>, backslashes made slashes.
 *   SQLExecDirect, SQLPrepare: Access's "SELECT TOP n ..." becomes "SELECT ... LIMIT n", and
 *   #date# literals become quoted strings.
 *   SQLAllocHandle, SQLFreeHandle, SQLDisconnect: run one at a time. The SQLite driver keeps the
 *   connections of its one environment in a list that it changes without a lock, while the
 *   program opens and closes connections on several threads at once.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dlfcn.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sql.h>
#include <sqlext.h>

/* SQLITE_DRIVER, the path of Debian's libsqlite3odbc.so on this machine, comes from build.sh (-D). */

static void *real_function(const char *name)
{
	static void *driver;
	if (!driver) driver = dlopen(SQLITE_DRIVER, RTLD_NOW | RTLD_GLOBAL);
	return driver ? dlsym(driver, name) : NULL;
}

static char *copy_text(const SQLCHAR *text, SQLINTEGER length)
{
	size_t n = (length == SQL_NTS) ? strlen((const char *)text) : (size_t)length;
	char *result = malloc(n + 1);
	memcpy(result, text, n);
	result[n] = '\0';
	return result;
}

/* Access SQL to SQLite SQL: TOP n to LIMIT n, #date# to 'date'. The caller frees the result. */
static char *translate(const SQLCHAR *text, SQLINTEGER length)
{
	char *sql = copy_text(text, length);
	char *p = sql, *quote = NULL;
	for (; *p; p++) {
		if (*p == '\'') quote = quote ? NULL : p;
		else if (*p == '#' && !quote) *p = '\'';
	}
	p = sql;
	while (isspace((unsigned char)*p)) p++;
	if (strncasecmp(p, "SELECT TOP ", 11) == 0) {
		char *digits = p + 11, *rest;
		long count = strtol(digits, &rest, 10);
		char *result = malloc(strlen(sql) + 32);
		strcpy(result, "SELECT");
		strcat(result, rest);
		sprintf(result + strlen(result), " LIMIT %ld", count);
		free(sql);
		return result;
	}
	return sql;
}

SQLRETURN SQL_API SQLDriverConnect(SQLHDBC hdbc, SQLHWND hwnd, SQLCHAR *in, SQLSMALLINT in_length,
	SQLCHAR *out, SQLSMALLINT out_max, SQLSMALLINT *out_length, SQLUSMALLINT completion)
{
	SQLRETURN (SQL_API *connect)(SQLHDBC, SQLHWND, SQLCHAR *, SQLSMALLINT, SQLCHAR *, SQLSMALLINT,
		SQLSMALLINT *, SQLUSMALLINT) = real_function("SQLDriverConnect");
	char *source = copy_text(in, in_length);
	char *result = calloc(strlen(source) + 16, 1);
	char *pair, *next;
	for (pair = strtok_r(source, ";", &next); pair; pair = strtok_r(NULL, ";", &next)) {
		if (strncasecmp(pair, "Dbq=", 4) == 0) {
			char *c;
			strcat(result, "Database=");
			for (c = result + strlen(result), pair += 4; *pair; pair++, c++) *c = (*pair == '\\') ? '/' : *pair;
			*c = '\0';
		}
		else strcat(result, pair);
		strcat(result, ";");
	}
	SQLRETURN rc = connect(hdbc, hwnd, (SQLCHAR *)result, SQL_NTS, out, out_max, out_length, completion);
	free(source);
	free(result);
	return rc;
}

SQLRETURN SQL_API SQLExecDirect(SQLHSTMT stmt, SQLCHAR *text, SQLINTEGER length)
{
	SQLRETURN (SQL_API *execute)(SQLHSTMT, SQLCHAR *, SQLINTEGER) = real_function("SQLExecDirect");
	char *sql = translate(text, length);
	SQLRETURN rc = execute(stmt, (SQLCHAR *)sql, SQL_NTS);
	free(sql);
	return rc;
}

SQLRETURN SQL_API SQLPrepare(SQLHSTMT stmt, SQLCHAR *text, SQLINTEGER length)
{
	SQLRETURN (SQL_API *prepare)(SQLHSTMT, SQLCHAR *, SQLINTEGER) = real_function("SQLPrepare");
	char *sql = translate(text, length);
	SQLRETURN rc = prepare(stmt, (SQLCHAR *)sql, SQL_NTS);
	free(sql);
	return rc;
}

static pthread_mutex_t handles = PTHREAD_RECURSIVE_MUTEX_INITIALIZER_NP;

SQLRETURN SQL_API SQLAllocHandle(SQLSMALLINT type, SQLHANDLE input, SQLHANDLE *output)
{
	SQLRETURN (SQL_API *allocate)(SQLSMALLINT, SQLHANDLE, SQLHANDLE *) = real_function("SQLAllocHandle");
	pthread_mutex_lock(&handles);
	SQLRETURN rc = allocate(type, input, output);
	pthread_mutex_unlock(&handles);
	return rc;
}

SQLRETURN SQL_API SQLFreeHandle(SQLSMALLINT type, SQLHANDLE handle)
{
	SQLRETURN (SQL_API *release)(SQLSMALLINT, SQLHANDLE) = real_function("SQLFreeHandle");
	pthread_mutex_lock(&handles);
	SQLRETURN rc = release(type, handle);
	pthread_mutex_unlock(&handles);
	return rc;
}

SQLRETURN SQL_API SQLDisconnect(SQLHDBC hdbc)
{
	SQLRETURN (SQL_API *disconnect)(SQLHDBC) = real_function("SQLDisconnect");
	pthread_mutex_lock(&handles);
	SQLRETURN rc = disconnect(hdbc);
	pthread_mutex_unlock(&handles);
	return rc;
}
