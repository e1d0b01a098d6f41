/*
 * Stand-in for ECD.dll, the maker's native library of the HMI client (038) and the HMI designer.
 * Only the binary design reader (__btgd_*) that 038's BinTGDReader calls is here. It reads plain
 * BTGD files as 001's TGDBinWriter writes them: a 0x0E "BTGD" signature, the offset of the code
 * stream, the element-name and value tables ("ELM", "VAL": a count, then UTF-8 strings each with
 * a 16-bit length) and the 16-bit codes (0x4000 start element, 0x2000 attribute name followed by
 * its value, 0x8000|0x4000 end element, other codes text values). It decrypts nothing: a file
 * that is not a plain BTGD gives ECD_ERROR_CRYPT. Licensing and the other ECD functions are not
 * provided.
 * The reader behaves like System.Xml.XmlReader over the same document, except that an empty
 * element is followed by an end element node (BinTGDReader.Read steps over it). Strings are
 * returned as UTF-16, as the callers marshal them (CharSet.Unicode, PtrToStringUni).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;

#define ECD_OK 0
#define ECD_FAIL (-1)
#define ECD_ERROR_ARG (-2)
#define ECD_ERROR_CRYPT (-3)
#define ECD_ERROR_FILE (-4)
#define ECD_INVALID_OPERATION (-6)

/* System.Xml.XmlNodeType values */
#define NT_NONE 0
#define NT_ELEMENT 1
#define NT_ATTRIBUTE 2
#define NT_TEXT 3
#define NT_END_ELEMENT 15

#define MAX_READERS 64

typedef struct { int name; int value; } Attr;

typedef struct {
    int type;
    int name;       /* element name index, -1 for text */
    int value;      /* value index for text, -1 otherwise */
    int depth;
    int empty;      /* element without content */
    int firstAttr;
    int attrCount;
    int end;        /* index of the element's end node */
} Node;

typedef struct {
    int used;
    wchar16 **names;
    int nameCount;
    wchar16 **values;
    int valueCount;
    Node *nodes;
    int nodeCount;
    Attr *attrs;
    int attrTotal;
    int pos;
    int attr;       /* current attribute of the element at pos, -1 when on the node itself */
    wchar16 *readString;
} Reader;

static Reader s_readers[MAX_READERS];
static const wchar16 s_empty[1] = { 0 };

static size_t wlen(const wchar16 *s)
{
    size_t n = 0;
    while (s[n]) n++;
    return n;
}

/* UTF-8 bytes to a zero-terminated UTF-16 string. */
static wchar16 *utf8_to_utf16(const unsigned char *s, size_t len)
{
    wchar16 *out = malloc((len + 1) * sizeof(wchar16));
    size_t i = 0, o = 0;
    if (!out) return NULL;
    while (i < len) {
        uint32_t c = s[i];
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (extra) c &= 0x3F >> extra;
        i++;
        while (extra-- > 0 && i < len) c = (c << 6) | (s[i++] & 0x3F);
        if (c >= 0x10000) {
            c -= 0x10000;
            out[o++] = (wchar16)(0xD800 + (c >> 10));
            out[o++] = (wchar16)(0xDC00 + (c & 0x3FF));
        } else {
            out[o++] = (wchar16)c;
        }
    }
    out[o] = 0;
    return out;
}

/* UTF-16 file name to UTF-8 for fopen. */
static char *utf16_to_utf8(const wchar16 *s)
{
    size_t n = wlen(s), o = 0, i;
    char *out = malloc(n * 4 + 1);
    if (!out) return NULL;
    for (i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = (char)(0xC0 | (c >> 6)); out[o++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { out[o++] = (char)(0xE0 | (c >> 12)); out[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
        else { out[o++] = (char)(0xF0 | (c >> 18)); out[o++] = (char)(0x80 | ((c >> 12) & 0x3F)); out[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[o] = 0;
    return out;
}

static uint32_t get32(const unsigned char *p) { return p[0] | (p[1] << 8) | (p[2] << 16) | ((uint32_t)p[3] << 24); }
static uint16_t get16(const unsigned char *p) { return (uint16_t)(p[0] | (p[1] << 8)); }

static void free_reader(Reader *r)
{
    int i;
    for (i = 0; i < r->nameCount; i++) free(r->names[i]);
    for (i = 0; i < r->valueCount; i++) free(r->values[i]);
    free(r->names);
    free(r->values);
    free(r->nodes);
    free(r->attrs);
    free(r->readString);
    memset(r, 0, sizeof(*r));
}

/* Reads a string table at *pos; returns 0 on a malformed table. */
static int read_table(const unsigned char *data, size_t size, size_t *pos, const char *sig, wchar16 ***table, int *count)
{
    uint32_t n, i;
    if (*pos + 12 > size || data[*pos] != 0x0E || memcmp(data + *pos + 1, sig, 3) != 0) return 0;
    n = get32(data + *pos + 8);
    *pos += 12;
    *table = calloc(n ? n : 1, sizeof(wchar16 *));
    if (!*table) return 0;
    *count = (int)n;
    for (i = 0; i < n; i++) {
        uint16_t len;
        if (*pos + 2 > size) return 0;
        len = get16(data + *pos);
        if (*pos + 2 + len > size) return 0;
        (*table)[i] = utf8_to_utf16(data + *pos + 2, len);
        *pos += 2 + len;
    }
    return 1;
}

static int add_node(Reader *r, int *cap, Node node)
{
    if (r->nodeCount == *cap) {
        Node *grown = realloc(r->nodes, (*cap * 2 + 16) * sizeof(Node));
        if (!grown) return 0;
        r->nodes = grown;
        *cap = *cap * 2 + 16;
    }
    r->nodes[r->nodeCount++] = node;
    return 1;
}

static int parse(Reader *r, const unsigned char *data, size_t size)
{
    size_t pos = 25, body, ncodes, i;
    int nodeCap = 0, attrCap = 0, top = 0;
    int *stack;

    body = get32(data + 9);
    if (!read_table(data, size, &pos, "ELM", &r->names, &r->nameCount)) return 0;
    if (!read_table(data, size, &pos, "VAL", &r->values, &r->valueCount)) return 0;
    if (body > size) return 0;
    ncodes = (size - body) / 2;
    stack = malloc((ncodes + 1) * sizeof(int));
    if (!stack) return 0;

    for (i = 0; i < ncodes;) {
        uint16_t c = get16(data + body + 2 * i);
        int index = c & 0x1FFF;
        if ((c & 0xC000) == 0xC000) {
            Node end = { NT_END_ELEMENT, index, -1, 0, 0, 0, 0, -1 };
            int start;
            if (top == 0) break;
            start = stack[--top];
            end.depth = r->nodes[start].depth;
            r->nodes[start].empty = r->nodeCount == start + 1;
            r->nodes[start].end = r->nodeCount;
            if (!add_node(r, &nodeCap, end)) break;
            i++;
        } else if (c & 0x4000) {
            Node el = { NT_ELEMENT, index, -1, top, 0, r->attrTotal, 0, -1 };
            i++;
            while (i + 1 < ncodes && (get16(data + body + 2 * i) & 0xE000) == 0x2000) {
                if (r->attrTotal == attrCap) {
                    Attr *grown = realloc(r->attrs, (attrCap * 2 + 16) * sizeof(Attr));
                    if (!grown) { free(stack); return 0; }
                    r->attrs = grown;
                    attrCap = attrCap * 2 + 16;
                }
                r->attrs[r->attrTotal].name = get16(data + body + 2 * i) & 0x1FFF;
                r->attrs[r->attrTotal].value = get16(data + body + 2 * i + 2) & 0x1FFF;
                r->attrTotal++;
                el.attrCount++;
                i += 2;
            }
            stack[top++] = r->nodeCount;
            if (!add_node(r, &nodeCap, el)) break;
        } else if (c & 0x2000) {
            i += 2; /* an attribute outside a start tag: not written by TGDBinWriter */
        } else {
            /* An empty value is no node, as in the XML form, where it gives an empty element. */
            if (index < r->valueCount && r->values[index][0] != 0) {
                Node text = { NT_TEXT, -1, index, top, 0, 0, 0, -1 };
                if (!add_node(r, &nodeCap, text)) break;
            }
            i++;
        }
    }
    free(stack);
    for (i = 0; i < (size_t)r->nodeCount; i++) {
        Node *n = &r->nodes[i];
        if (n->name >= r->nameCount || n->value >= r->valueCount) return 0;
    }
    for (i = 0; i < (size_t)r->attrTotal; i++) {
        if (r->attrs[i].name >= r->nameCount || r->attrs[i].value >= r->valueCount) return 0;
    }
    return r->nodeCount > 0;
}

static Reader *get_reader(int token)
{
    if (token < 0 || token >= MAX_READERS || !s_readers[token].used) return NULL;
    return &s_readers[token];
}

static Node *current(Reader *r)
{
    return r->pos < r->nodeCount ? &r->nodes[r->pos] : NULL;
}

int __btgd_alloc(int *token, const wchar16 *file, int ctoken)
{
    FILE *f;
    char *path;
    unsigned char *data;
    long size;
    int slot, ok;
    static const unsigned char sig[5] = { 0x0E, 'B', 'T', 'G', 'D' };
    (void)ctoken;

    if (!token || !file) return ECD_ERROR_ARG;
    *token = -1;
    for (slot = 0; slot < MAX_READERS && s_readers[slot].used; slot++) ;
    if (slot == MAX_READERS) return ECD_FAIL;

    path = utf16_to_utf8(file);
    f = path ? fopen(path, "rb") : NULL;
    free(path);
    if (!f) return ECD_ERROR_FILE;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    fseek(f, 0, SEEK_SET);
    data = malloc(size > 0 ? (size_t)size : 1);
    if (!data || fread(data, 1, (size_t)size, f) != (size_t)size) {
        fclose(f);
        free(data);
        return ECD_ERROR_FILE;
    }
    fclose(f);

    if (size < 25 || memcmp(data, sig, 5) != 0) {
        free(data);
        return ECD_ERROR_CRYPT;
    }

    memset(&s_readers[slot], 0, sizeof(Reader));
    s_readers[slot].used = 1;
    s_readers[slot].attr = -1;
    ok = parse(&s_readers[slot], data, (size_t)size);
    free(data);
    if (!ok) {
        free_reader(&s_readers[slot]);
        return ECD_ERROR_FILE;
    }
    *token = slot;
    return ECD_OK;
}

int __btgd_release(int token)
{
    Reader *r = get_reader(token);
    if (!r) return ECD_INVALID_OPERATION;
    free_reader(r);
    return ECD_OK;
}

unsigned char __btgd_mtfa(int token)
{
    Reader *r = get_reader(token);
    Node *n = r ? current(r) : NULL;
    if (!n || n->type != NT_ELEMENT || n->attrCount == 0) return 0;
    r->attr = 0;
    return 1;
}

unsigned char __btgd_mtna(int token)
{
    Reader *r = get_reader(token);
    Node *n = r ? current(r) : NULL;
    if (!n || n->type != NT_ELEMENT) return 0;
    if (r->attr + 1 >= n->attrCount) return 0;
    r->attr++;
    return 1;
}

unsigned char __btgd_mta(int token, const wchar16 *name)
{
    Reader *r = get_reader(token);
    Node *n = r ? current(r) : NULL;
    int i;
    if (!n || !name || n->type != NT_ELEMENT) return 0;
    for (i = 0; i < n->attrCount; i++) {
        const wchar16 *an = r->names[r->attrs[n->firstAttr + i].name];
        size_t len = wlen(name);
        if (wlen(an) == len && memcmp(an, name, len * sizeof(wchar16)) == 0) {
            r->attr = i;
            return 1;
        }
    }
    return 0;
}

int __btgd_nt(int token)
{
    Reader *r = get_reader(token);
    Node *n = r ? current(r) : NULL;
    if (!n) return NT_NONE;
    return r->attr >= 0 ? NT_ATTRIBUTE : n->type;
}

int __btgd_mtc(int token)
{
    Reader *r = get_reader(token);
    if (!r) return NT_NONE;
    r->attr = -1; /* every node the reader holds is content */
    return __btgd_nt(token);
}

unsigned char __btgd_iee(int token)
{
    Reader *r = get_reader(token);
    Node *n = r ? current(r) : NULL;
    return n && r->attr < 0 && n->type == NT_ELEMENT && n->empty;
}

unsigned char __btgd_rd(int token)
{
    Reader *r = get_reader(token);
    if (!r) return 0;
    r->attr = -1;
    if (r->pos < r->nodeCount) r->pos++;
    return r->pos < r->nodeCount;
}

int __btgd_n(int token)
{
    Reader *r = get_reader(token);
    Node *n = r ? current(r) : NULL;
    if (!n) return -1;
    if (r->attr >= 0) return r->attrs[n->firstAttr + r->attr].name;
    return n->name;
}

const wchar16 *__btgd_getn(int token, int n)
{
    Reader *r = get_reader(token);
    if (!r || n < 0 || n >= r->nameCount) return s_empty;
    return r->names[n];
}

int __btgd_v(int token)
{
    Reader *r = get_reader(token);
    Node *n = r ? current(r) : NULL;
    if (!n) return -1;
    if (r->attr >= 0) return r->attrs[n->firstAttr + r->attr].value;
    return n->value;
}

const wchar16 *__btgd_getv(int token, int v)
{
    Reader *r = get_reader(token);
    if (!r || v < 0 || v >= r->valueCount) return s_empty;
    return r->values[v];
}

void __btgd_skip(int token)
{
    Reader *r = get_reader(token);
    Node *n = r ? current(r) : NULL;
    if (!n) return;
    r->attr = -1;
    /* An element is left with its content and end node (an empty one has an end node too). */
    r->pos = n->type == NT_ELEMENT && n->end >= 0 ? n->end + 1 : r->pos + 1;
}

/* As XmlReader.ReadString: the text of the element or text node, stopping on the next node that
 * is no text; an empty element gives "" and the reader stays on it. */
const wchar16 *__btgd_rs(int token)
{
    Reader *r = get_reader(token);
    Node *n = r ? current(r) : NULL;
    size_t len = 0;
    if (!n) return s_empty;
    r->attr = -1;
    free(r->readString);
    r->readString = NULL;
    if (n->type == NT_ELEMENT) {
        if (n->empty) return s_empty;
        r->pos++;
    }
    r->readString = calloc(1, sizeof(wchar16));
    while (r->readString && r->pos < r->nodeCount && r->nodes[r->pos].type == NT_TEXT) {
        const wchar16 *v = r->values[r->nodes[r->pos].value];
        size_t vl = wlen(v);
        wchar16 *grown = realloc(r->readString, (len + vl + 1) * sizeof(wchar16));
        if (!grown) break;
        r->readString = grown;
        memcpy(r->readString + len, v, vl * sizeof(wchar16));
        len += vl;
        r->readString[len] = 0;
        r->pos++;
    }
    return r->readString ? r->readString : s_empty;
}

int __btgd_depth(int token)
{
    Reader *r = get_reader(token);
    Node *n = r ? current(r) : NULL;
    if (!n) return 0;
    return r->attr >= 0 ? n->depth + 1 : n->depth;
}
