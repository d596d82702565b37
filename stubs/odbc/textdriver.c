/*
 * Stand-in for the Windows ODBC "Microsoft Text Driver (*.txt; *.csv)", for unixODBC. It serves
 * "select * from [NAME#csv]" by reading Dbq/NAME.csv from the connection string's Dbq folder: the first
 * line names the columns, every later line is a row, and a quoted field may hold commas, line breaks and
 * doubled quotes. Every column is text. Only the functions that Mono's System.Data.Odbc calls are here.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sql.h>
#include <sqlext.h>

typedef struct
{
    char state[6];
    char message[1024];
} Diag;

typedef struct
{
    Diag diag;
    char dbq[1024];
} Dbc;

typedef struct
{
    Diag diag;
    Dbc *dbc;
    int columns;
    char **names;
    int rows;
    char ***cells;
    int current;        /* row fetched last, -1 before the first */
    int column;         /* column that SQLGetData read last */
    SQLLEN offset;      /* what SQLGetData has handed out of that column's cell */
} Stmt;

static void set_diag(Diag *d, const char *state, const char *message)
{
    snprintf(d->state, sizeof d->state, "%s", state);
    snprintf(d->message, sizeof d->message, "%s", message);
}

static SQLRETURN copy_out(const char *text, SQLCHAR *buffer, SQLLEN length, void *written, int small)
{
    size_t n = strlen(text);
    if (written)
    {
        if (small) *(SQLSMALLINT *)written = (SQLSMALLINT)n;
        else *(SQLINTEGER *)written = (SQLINTEGER)n;
    }
    if (buffer && length > 0)
    {
        snprintf((char *)buffer, (size_t)length, "%s", text);
        if (n >= (size_t)length) return SQL_SUCCESS_WITH_INFO;
    }
    return SQL_SUCCESS;
}

static void free_result(Stmt *s)
{
    for (int r = 0; r < s->rows; r++)
    {
        for (int c = 0; c < s->columns; c++) free(s->cells[r][c]);
        free(s->cells[r]);
    }
    for (int c = 0; c < s->columns; c++) free(s->names[c]);
    free(s->cells);
    free(s->names);
    s->cells = NULL;
    s->names = NULL;
    s->rows = s->columns = 0;
    s->current = -1;
}

/* Reads one CSV record from *p into a growing array of fields; returns the number of fields, 0 at the end. */
static int read_record(const char **p, char ***fields)
{
    const char *s = *p;
    int count = 0, capacity = 8;
    if (*s == '\0') return 0;
    *fields = malloc(sizeof(char *) * capacity);
    for (;;)
    {
        size_t size = 64, used = 0;
        char *field = malloc(size);
        int quoted = (*s == '"');
        if (quoted) s++;
        while (*s)
        {
            if (quoted && *s == '"')
            {
                if (s[1] == '"') s++;
                else { quoted = 0; s++; continue; }
            }
            else if (!quoted && (*s == ',' || *s == '\r' || *s == '\n')) break;
            if (used + 2 > size) field = realloc(field, size *= 2);
            field[used++] = *s++;
        }
        field[used] = '\0';
        if (count == capacity) *fields = realloc(*fields, sizeof(char *) * (capacity *= 2));
        (*fields)[count++] = field;
        if (*s == ',') { s++; continue; }
        if (*s == '\r') s++;
        if (*s == '\n') s++;
        break;
    }
    *p = s;
    return count;
}

/* Loads folder/name.csv; returns 0, or -1 when the file can't be read. */
static int load_csv(Stmt *s, const char *folder, const char *name)
{
    char path[2048];
    snprintf(path, sizeof path, "%s/%s.csv", folder, name);
    FILE *f = fopen(path, "rb");
    if (!f) return -1;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = malloc((size_t)size + 1);
    size_t got = fread(text, 1, (size_t)size, f);
    text[got] = '\0';
    fclose(f);
    const char *p = text;
    if ((unsigned char)p[0] == 0xEF && (unsigned char)p[1] == 0xBB && (unsigned char)p[2] == 0xBF) p += 3;
    s->columns = read_record(&p, &s->names);
    int capacity = 16;
    s->cells = malloc(sizeof(char **) * capacity);
    char **fields;
    int n;
    while ((n = read_record(&p, &fields)) > 0)
    {
        if (n == 1 && fields[0][0] == '\0') { free(fields[0]); free(fields); continue; }
        fields = realloc(fields, sizeof(char *) * (n > s->columns ? n : s->columns));
        for (int c = n; c < s->columns; c++) fields[c] = strdup("");
        for (int c = s->columns; c < n; c++) free(fields[c]);
        if (s->rows == capacity) s->cells = realloc(s->cells, sizeof(char **) * (capacity *= 2));
        s->cells[s->rows++] = fields;
    }
    free(text);
    return 0;
}

/* Appends UTF-8 text as UTF-16 code units (SQLWCHAR); returns the number of units. */
static size_t to_utf16(const unsigned char *s, SQLWCHAR *out)
{
    size_t n = 0;
    while (*s)
    {
        unsigned int c = *s++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- && (*s & 0xC0) == 0x80) c = (c << 6) | (*s++ & 0x3F);
        if (c >= 0x10000)
        {
            c -= 0x10000;
            if (out) { out[n] = (SQLWCHAR)(0xD800 + (c >> 10)); out[n + 1] = (SQLWCHAR)(0xDC00 + (c & 0x3FF)); }
            n += 2;
        }
        else
        {
            if (out) out[n] = (SQLWCHAR)c;
            n++;
        }
    }
    return n;
}

SQLRETURN SQL_API SQLAllocHandle(SQLSMALLINT type, SQLHANDLE input, SQLHANDLE *output)
{
    if (type == SQL_HANDLE_ENV) *output = calloc(1, sizeof(Diag));
    else if (type == SQL_HANDLE_DBC) *output = calloc(1, sizeof(Dbc));
    else if (type == SQL_HANDLE_STMT)
    {
        Stmt *s = calloc(1, sizeof(Stmt));
        s->dbc = input;
        s->current = -1;
        *output = s;
    }
    else return SQL_ERROR;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLFreeHandle(SQLSMALLINT type, SQLHANDLE handle)
{
    if (type == SQL_HANDLE_STMT) free_result(handle);
    free(handle);
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLFreeStmt(SQLHSTMT handle, SQLUSMALLINT option)
{
    if (option == SQL_DROP) return SQLFreeHandle(SQL_HANDLE_STMT, handle);
    if (option == SQL_CLOSE) free_result(handle);
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLSetEnvAttr(SQLHENV env, SQLINTEGER attribute, SQLPOINTER value, SQLINTEGER length)
{
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLSetConnectAttr(SQLHDBC dbc, SQLINTEGER attribute, SQLPOINTER value, SQLINTEGER length)
{
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLSetStmtAttr(SQLHSTMT stmt, SQLINTEGER attribute, SQLPOINTER value, SQLINTEGER length)
{
    return SQL_SUCCESS;
}

/* Keeps the Dbq folder of "Driver={...};Dbq=FOLDER;Extensions=...;". */
SQLRETURN SQL_API SQLDriverConnect(SQLHDBC handle, SQLHWND window, SQLCHAR *in, SQLSMALLINT inLength,
    SQLCHAR *out, SQLSMALLINT outLength, SQLSMALLINT *written, SQLUSMALLINT completion)
{
    Dbc *dbc = handle;
    char text[2048];
    size_t n = inLength == SQL_NTS ? strlen((char *)in) : (size_t)inLength;
    if (n >= sizeof text) n = sizeof text - 1;
    memcpy(text, in, n);
    text[n] = '\0';
    for (char *part = strtok(text, ";"); part; part = strtok(NULL, ";"))
    {
        while (isspace((unsigned char)*part)) part++;
        if (strncasecmp(part, "dbq=", 4) == 0) snprintf(dbc->dbq, sizeof dbc->dbq, "%s", part + 4);
    }
    if (dbc->dbq[0] == '\0')
    {
        set_diag(&dbc->diag, "HY000", "Text driver: the connection string names no Dbq folder");
        return SQL_ERROR;
    }
    memcpy(text, in, n);
    text[n] = '\0';
    return copy_out(text, out, outLength, written, 1);
}

SQLRETURN SQL_API SQLDisconnect(SQLHDBC dbc)
{
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLGetInfo(SQLHDBC dbc, SQLUSMALLINT type, SQLPOINTER value, SQLSMALLINT length, SQLSMALLINT *written)
{
    if (type == SQL_DRIVER_ODBC_VER) return copy_out("03.00", value, length, written, 1);
    if (value) *(SQLUINTEGER *)value = 0;
    if (written) *written = sizeof(SQLUINTEGER);
    return SQL_SUCCESS;
}

/* Serves "select * from [NAME#csv]"; a missing file is error 42S02. */
SQLRETURN SQL_API SQLExecDirect(SQLHSTMT handle, SQLCHAR *sql, SQLINTEGER length)
{
    Stmt *s = handle;
    char text[2048], name[1024], message[1200];
    size_t n = length == SQL_NTS ? strlen((char *)sql) : (size_t)length;
    if (n >= sizeof text) n = sizeof text - 1;
    memcpy(text, sql, n);
    text[n] = '\0';
    free_result(s);
    s->diag.state[0] = '\0';
    char *open = strchr(text, '['), *close = strstr(text, "#csv]");
    if (strncasecmp(text, "select * from", 13) != 0 || !open || !close || close < open)
    {
        set_diag(&s->diag, "42000", "Text driver: only select * from [NAME#csv] is understood");
        return SQL_ERROR;
    }
    size_t j = 0;
    for (char *p = open + 1; p < close && j < sizeof name - 1; p++)
    {
        if (p[0] == ']' && p[1] == ']') p++;
        name[j++] = *p;
    }
    name[j] = '\0';
    if (load_csv(s, s->dbc->dbq, name) != 0)
    {
        snprintf(message, sizeof message, "Text driver: no table %s#csv: cannot read %s/%s.csv", name, s->dbc->dbq, name);
        set_diag(&s->diag, "42S02", message);
        return SQL_ERROR;
    }
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLNumResultCols(SQLHSTMT handle, SQLSMALLINT *count)
{
    *count = (SQLSMALLINT)((Stmt *)handle)->columns;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLRowCount(SQLHSTMT handle, SQLLEN *count)
{
    *count = -1;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLMoreResults(SQLHSTMT handle)
{
    return SQL_NO_DATA;
}

/* Mono's Odbc asks here for a column's name, answered in UTF-16 with its length in bytes; every column is text. */
SQLRETURN SQL_API SQLColAttributeW(SQLHSTMT handle, SQLUSMALLINT column, SQLUSMALLINT field, SQLPOINTER text,
    SQLSMALLINT length, SQLSMALLINT *written, SQLLEN *number)
{
    Stmt *s = handle;
    if (column < 1 || column > s->columns) { set_diag(&s->diag, "07009", "Text driver: no such column"); return SQL_ERROR; }
    const unsigned char *name = (const unsigned char *)(field == SQL_DESC_NAME ? s->names[column - 1] : "");
    if (number) *number = field == SQL_DESC_CONCISE_TYPE ? SQL_VARCHAR : 0;
    size_t n = to_utf16(name, NULL), room = length > 0 ? (size_t)length / sizeof(SQLWCHAR) : 0;
    SQLWCHAR *units = malloc((n + 1) * sizeof(SQLWCHAR));
    to_utf16(name, units);
    if (written) *written = (SQLSMALLINT)(n * sizeof(SQLWCHAR));
    if (text && room > 0)
    {
        size_t part = n < room ? n : room - 1;
        memcpy(text, units, part * sizeof(SQLWCHAR));
        ((SQLWCHAR *)text)[part] = 0;
    }
    free(units);
    return text && n >= room ? SQL_SUCCESS_WITH_INFO : SQL_SUCCESS;
}

SQLRETURN SQL_API SQLFetch(SQLHSTMT handle)
{
    Stmt *s = handle;
    if (s->current + 1 >= s->rows) return SQL_NO_DATA;
    s->current++;
    s->column = 0;
    return SQL_SUCCESS;
}

/* Hands out the current row's cell as SQL_C_CHAR (UTF-8) or SQL_C_WCHAR (UTF-16), in parts if the buffer is short. */
SQLRETURN SQL_API SQLGetData(SQLHSTMT handle, SQLUSMALLINT column, SQLSMALLINT type, SQLPOINTER value,
    SQLLEN length, SQLLEN *indicator)
{
    Stmt *s = handle;
    if (s->current < 0 || s->current >= s->rows || column < 1 || column > s->columns)
    {
        set_diag(&s->diag, "07009", "Text driver: no such row or column");
        return SQL_ERROR;
    }
    if (s->column != column) s->offset = 0;
    s->column = column;
    const char *cell = s->cells[s->current][column - 1];
    int wide = (type == SQL_C_WCHAR);
    size_t unit = wide ? sizeof(SQLWCHAR) : 1;
    size_t total = wide ? to_utf16((const unsigned char *)cell, NULL) : strlen(cell);
    char *data = malloc((total + 1) * unit);
    if (wide) to_utf16((const unsigned char *)cell, (SQLWCHAR *)data);
    else memcpy(data, cell, total);
    memset(data + total * unit, 0, unit);
    size_t offset = (size_t)s->offset;
    if (offset > 0 && offset >= total * unit) { free(data); return SQL_NO_DATA; }
    size_t left = total * unit - offset;
    if (indicator) *indicator = (SQLLEN)left;
    size_t room = length > (SQLLEN)unit ? ((size_t)length / unit - 1) * unit : 0;
    size_t part = left < room ? left : room;
    if (value && length >= (SQLLEN)unit)
    {
        memcpy(value, data + offset, part);
        memset((char *)value + part, 0, unit);
    }
    s->offset += (SQLLEN)part;
    free(data);
    if (part < left) { set_diag(&s->diag, "01004", "String data, right truncated"); return SQL_SUCCESS_WITH_INFO; }
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLGetDiagRec(SQLSMALLINT type, SQLHANDLE handle, SQLSMALLINT record, SQLCHAR *state,
    SQLINTEGER *native, SQLCHAR *message, SQLSMALLINT length, SQLSMALLINT *written)
{
    Diag *d = handle;
    if (record != 1 || type == SQL_HANDLE_ENV || d->state[0] == '\0') return SQL_NO_DATA;
    if (state) memcpy(state, d->state, 6);
    if (native) *native = 0;
    return copy_out(d->message, message, length, written, 1);
}

/* unixODBC reads a driver's errors through SQLGetDiagField and SQLGetDiagRec together. */
SQLRETURN SQL_API SQLGetDiagField(SQLSMALLINT type, SQLHANDLE handle, SQLSMALLINT record, SQLSMALLINT field,
    SQLPOINTER value, SQLSMALLINT length, SQLSMALLINT *written)
{
    Diag *d = handle;
    int count = type != SQL_HANDLE_ENV && d->state[0] != '\0';
    if (field == SQL_DIAG_NUMBER)
    {
        if (value) *(SQLINTEGER *)value = count;
        return SQL_SUCCESS;
    }
    if (record != 1 || !count) return SQL_NO_DATA;
    switch (field)
    {
    case SQL_DIAG_SQLSTATE: return copy_out(d->state, value, length, written, 1);
    case SQL_DIAG_MESSAGE_TEXT: return copy_out(d->message, value, length, written, 1);
    case SQL_DIAG_NATIVE: if (value) *(SQLINTEGER *)value = 0; return SQL_SUCCESS;
    }
    return SQL_NO_DATA;
}
