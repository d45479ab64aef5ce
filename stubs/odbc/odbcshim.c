/*
 * Sustituto (stand-in) de SQL Server, parte ODBC: Mono carga esta biblioteca en lugar de
 * libodbc.so.2 (ver stubs/setup.sh). Define solo SQLDriverConnectW y SQLExecDirectW; toda otra
 * llamada queda en unixODBC, que PostgreSQL atiende por medio de psqlODBC.
 *  - SQLDriverConnectW: "FileDSN=<ruta>" se conecta con las claves de la sección [ODBC] del
 *    archivo, que unixODBC no lee por esta vía.
 *  - SQLExecDirectW: traduce las dos formas de SQL Server que envía el programa y PostgreSQL no
 *    tiene; toda otra sentencia pasa sin cambios.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sql.h>
#include <sqlucode.h>

typedef SQLRETURN (*DriverConnectW)(SQLHDBC, SQLHWND, SQLWCHAR *, SQLSMALLINT, SQLWCHAR *,
                                    SQLSMALLINT, SQLSMALLINT *, SQLUSMALLINT);
typedef SQLRETURN (*ExecDirectW)(SQLHSTMT, SQLWCHAR *, SQLINTEGER);

static void *real(const char *name)
{
    static void *lib;
    if (!lib) lib = dlopen("libodbc.so.2", RTLD_NOW);
    return dlsym(lib, name);
}

static char *to_utf8(const SQLWCHAR *w, long n)
{
    if (n < 0) for (n = 0; w[n]; n++);
    char *s = malloc(n * 3 + 1), *p = s;
    for (long i = 0; i < n; i++) {
        unsigned c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 0x3F); *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return s;
}

static SQLWCHAR *to_utf16(const char *s)
{
    SQLWCHAR *w = malloc((strlen(s) + 1) * sizeof(SQLWCHAR)), *p = w;
    const unsigned char *u = (const unsigned char *)s;
    while (*u) {
        unsigned c = *u++;
        if (c >= 0xF0) { c = (c & 7) << 18 | (u[0] & 0x3F) << 12 | (u[1] & 0x3F) << 6 | (u[2] & 0x3F); u += 3; }
        else if (c >= 0xE0) { c = (c & 15) << 12 | (u[0] & 0x3F) << 6 | (u[1] & 0x3F); u += 2; }
        else if (c >= 0xC0) { c = (c & 31) << 6 | (u[0] & 0x3F); u += 1; }
        if (c >= 0x10000) { c -= 0x10000; *p++ = 0xD800 + (c >> 10); *p++ = 0xDC00 + (c & 0x3FF); }
        else *p++ = c;
    }
    *p = 0;
    return w;
}

/* "FileDSN=<ruta>;..." -> "CLAVE=valor;..." de la sección [ODBC]; NULL si no hay FileDSN. */
static char *file_dsn(const char *cs)
{
    const char *k = strcasestr(cs, "FILEDSN=");
    if (!k) return NULL;
    k += 8;
    char path[4096];
    snprintf(path, sizeof path, "%.*s", (int)strcspn(k, ";"), k);
    FILE *f = fopen(path, "r");
    if (!f) return NULL;
    char line[1024], *out = calloc(1, 1);
    int odbc = 0;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (line[0] == '[') { odbc = !strcasecmp(line, "[ODBC]"); continue; }
        if (!odbc || !strchr(line, '=')) continue;
        char *joined;
        if (asprintf(&joined, "%s%s;", out, line) < 0) break;
        free(out);
        out = joined;
    }
    fclose(f);
    return out;
}

typedef struct { const char *p; int n; } tok;

static int split(const char *s, tok *t, int max)
{
    int k = 0;
    while (k < max) {
        while (isspace((unsigned char)*s)) s++;
        if (!*s) break;
        t[k].p = s;
        while (*s && !isspace((unsigned char)*s)) s++;
        t[k].n = s - t[k].p;
        k++;
    }
    return k;
}

static int is(tok t, const char *w) { return t.n == (int)strlen(w) && !strncasecmp(t.p, w, t.n); }

static int same(tok a, tok b) { return a.n == b.n && !strncasecmp(a.p, b.p, a.n); }

static int find(const tok *t, int from, int k, const char *w)
{
    while (from < k && !is(t[from], w)) from++;
    return from;
}

/* La cláusula SET sin el alias del destino delante de cada columna asignada. */
static char *unqualify(const char *set, int n, tok alias)
{
    char *out = malloc(n + 1), *p = out;
    int start = 1;
    for (int i = 0; i < n; i++) {
        if (start && isspace((unsigned char)set[i])) { *p++ = set[i]; continue; }
        if (start && i + alias.n < n && !strncasecmp(set + i, alias.p, alias.n) && set[i + alias.n] == '.')
            i += alias.n + 1;
        start = set[i] == ',';
        *p++ = set[i];
    }
    *p = 0;
    return out;
}

/* Las formas de SQL Server en forma de PostgreSQL; NULL si la sentencia no es de esas formas. */
static char *rewrite(const char *s)
{
    tok t[256];
    int k = split(s, t, 256);
    char *out = NULL;
    /* SELECT TOP n ... -> SELECT ... LIMIT n */
    if (k >= 4 && is(t[0], "SELECT") && is(t[1], "TOP") && strspn(t[2].p, "0123456789") == (size_t)t[2].n) {
        if (asprintf(&out, "SELECT %s LIMIT %.*s", t[3].p, t[2].n, t[2].p) < 0) out = NULL;
        return out;
    }
    /* UPDATE a SET a.col = ... FROM T a [INNER] JOIN U b ON cond [WHERE w]
       -> UPDATE T a SET col = ... FROM U b WHERE (cond) [AND (w)] */
    if (k < 4 || !is(t[0], "UPDATE") || !is(t[2], "SET")) return NULL;
    int f = find(t, 3, k, "FROM"), j = f + 3;
    if (j < k && is(t[j], "INNER")) j++;
    if (j + 4 >= k || !same(t[f + 2], t[1]) || !is(t[j], "JOIN") || !is(t[j + 3], "ON"))
        return NULL;
    int w = find(t, j + 4, k, "WHERE");
    const char *cond = t[j + 4].p, *end = s + strlen(s);
    int condn = (w < k ? t[w].p : end) - cond;
    char *set = unqualify(t[3].p, t[f].p - t[3].p, t[1]);
    int r = w < k
        ? asprintf(&out, "UPDATE %.*s %.*s SET %s FROM %.*s %.*s WHERE (%.*s) AND (%s)", t[f + 1].n, t[f + 1].p,
                   t[1].n, t[1].p, set, t[j + 1].n, t[j + 1].p, t[j + 2].n, t[j + 2].p, condn, cond, t[w + 1].p)
        : asprintf(&out, "UPDATE %.*s %.*s SET %s FROM %.*s %.*s WHERE (%.*s)", t[f + 1].n, t[f + 1].p,
                   t[1].n, t[1].p, set, t[j + 1].n, t[j + 1].p, t[j + 2].n, t[j + 2].p, condn, cond);
    free(set);
    return r < 0 ? NULL : out;
}

SQLRETURN SQL_API SQLDriverConnectW(SQLHDBC dbc, SQLHWND wnd, SQLWCHAR *in, SQLSMALLINT inlen, SQLWCHAR *out,
                                    SQLSMALLINT outmax, SQLSMALLINT *outlen, SQLUSMALLINT completion)
{
    DriverConnectW connect = (DriverConnectW)real("SQLDriverConnectW");
    char *cs = to_utf8(in, inlen), *keys = file_dsn(cs);
    free(cs);
    if (!keys) return connect(dbc, wnd, in, inlen, out, outmax, outlen, completion);
    SQLWCHAR *w = to_utf16(keys);
    SQLRETURN rc = connect(dbc, wnd, w, SQL_NTS, out, outmax, outlen, completion);
    free(w);
    free(keys);
    return rc;
}

SQLRETURN SQL_API SQLExecDirectW(SQLHSTMT stmt, SQLWCHAR *sql, SQLINTEGER len)
{
    ExecDirectW exec = (ExecDirectW)real("SQLExecDirectW");
    char *s = to_utf8(sql, len), *pg = rewrite(s);
    free(s);
    if (!pg) return exec(stmt, sql, len);
    SQLWCHAR *w = to_utf16(pg);
    SQLRETURN rc = exec(stmt, w, SQL_NTS);
    free(w);
    free(pg);
    return rc;
}
