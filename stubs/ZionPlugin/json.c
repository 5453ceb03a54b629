/* Stand-in for the native ZionPlugin: a compact JSON parser and serializer (UTF-8 in and out).
 * Numbers keep whether they were written as integers, so integers go back out without a point. */
#include "json.h"
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <ctype.h>

typedef struct { const char *p; int err; } P;
typedef struct { char *b; size_t n, cap; } B;

static void ws(P *p) { while (*p->p && isspace((unsigned char)*p->p)) p->p++; }
J *j_new(int t) { J *v = calloc(1, sizeof(J)); v->t = t; return v; }
J *j_newstr(const char *s) { J *v = j_new(J_STR); v->s = strdup(s ? s : ""); return v; }
J *j_newnum(double n, int isint) { J *v = j_new(J_NUM); v->n = n; v->isint = isint; return v; }

static void bput(B *b, const char *s, size_t n) {
    if (b->n + n + 1 > b->cap) { b->cap = (b->n + n + 1) * 2; b->b = realloc(b->b, b->cap); }
    memcpy(b->b + b->n, s, n); b->n += n; b->b[b->n] = 0;
}
static void bputc(B *b, char c) { bput(b, &c, 1); }

static void utf8(B *b, unsigned u) {
    char o[4]; int n;
    if (u < 0x80) { o[0] = u; n = 1; }
    else if (u < 0x800) { o[0] = 0xC0 | u >> 6; o[1] = 0x80 | (u & 63); n = 2; }
    else if (u < 0x10000) { o[0] = 0xE0 | u >> 12; o[1] = 0x80 | (u >> 6 & 63); o[2] = 0x80 | (u & 63); n = 3; }
    else { o[0] = 0xF0 | u >> 18; o[1] = 0x80 | (u >> 12 & 63); o[2] = 0x80 | (u >> 6 & 63); o[3] = 0x80 | (u & 63); n = 4; }
    bput(b, o, n);
}

static char *pstr(P *p) {
    B b = {0}; unsigned u, lo;
    bput(&b, "", 0);
    p->p++;
    while (*p->p && *p->p != '"') {
        char c = *p->p++;
        if (c != '\\') { bputc(&b, c); continue; }
        c = *p->p++;
        switch (c) {
        case 'n': bputc(&b, '\n'); break; case 't': bputc(&b, '\t'); break;
        case 'r': bputc(&b, '\r'); break; case 'b': bputc(&b, '\b'); break;
        case 'f': bputc(&b, '\f'); break;
        case 'u':
            if (sscanf(p->p, "%4x", &u) != 1) { p->err = 1; return b.b; }
            p->p += 4;
            if (u >= 0xD800 && u < 0xDC00 && p->p[0] == '\\' && p->p[1] == 'u' && sscanf(p->p + 2, "%4x", &lo) == 1) {
                u = 0x10000 + ((u - 0xD800) << 10) + (lo - 0xDC00); p->p += 6;
            }
            utf8(&b, u); break;
        case 0: p->err = 1; return b.b;
        default: bputc(&b, c);
        }
    }
    if (*p->p != '"') p->err = 1; else p->p++;
    return b.b;
}

static J *pval(P *p) {
    J *v, **tail;
    ws(p);
    switch (*p->p) {
    case '{': case '[': {
        int obj = *p->p == '{';
        v = j_new(obj ? J_OBJ : J_ARR); tail = &v->c; p->p++; ws(p);
        if (*p->p == (obj ? '}' : ']')) { p->p++; return v; }
        for (;;) {
            char *k = NULL; J *e;
            ws(p);
            if (obj) {
                if (*p->p != '"') { p->err = 1; return v; }
                k = pstr(p); ws(p);
                if (*p->p != ':') { free(k); p->err = 1; return v; }
                p->p++;
            }
            e = pval(p); e->k = k; *tail = e; tail = &e->next;
            if (p->err) return v;
            ws(p);
            if (*p->p == ',') { p->p++; continue; }
            if (*p->p == (obj ? '}' : ']')) { p->p++; return v; }
            p->err = 1; return v;
        }
    }
    case '"': v = j_new(J_STR); v->s = pstr(p); return v;
    case 't': if (!strncmp(p->p, "true", 4)) { p->p += 4; return j_new(J_TRUE); } break;
    case 'f': if (!strncmp(p->p, "false", 5)) { p->p += 5; return j_new(J_FALSE); } break;
    case 'n': if (!strncmp(p->p, "null", 4)) { p->p += 4; return j_new(J_NULL); } break;
    default:
        if (*p->p == '-' || isdigit((unsigned char)*p->p)) {
            char *end; const char *s = p->p;
            v = j_newnum(strtod(s, &end), 1);
            for (; s < end; s++) if (*s == '.' || *s == 'e' || *s == 'E') v->isint = 0;
            p->p = end; return v;
        }
    }
    p->err = 1;
    return j_new(J_NULL);
}

J *j_parse(const char *text) {
    P p = { text, 0 };
    J *v;
    if (!text) return NULL;
    v = pval(&p); ws(&p);
    if (p.err || *p.p) { j_free(v); return NULL; }
    return v;
}

void j_free(J *v) {
    while (v) { J *n = v->next; j_free(v->c); free(v->k); free(v->s); free(v); v = n; }
}

static void dstr(B *b, const char *s) {
    bputc(b, '"');
    for (; *s; s++) {
        unsigned char c = *s; char e[8];
        if (c == '"' || c == '\\') { bputc(b, '\\'); bputc(b, c); }
        else if (c == '\n') bput(b, "\\n", 2);
        else if (c == '\r') bput(b, "\\r", 2);
        else if (c == '\t') bput(b, "\\t", 2);
        else if (c < 0x20) { snprintf(e, sizeof e, "\\u%04x", c); bput(b, e, 6); }
        else bputc(b, c);
    }
    bputc(b, '"');
}

static void dval(B *b, const J *v) {
    char num[40]; const J *e;
    switch (v->t) {
    case J_NULL: bput(b, "null", 4); break;
    case J_FALSE: bput(b, "false", 5); break;
    case J_TRUE: bput(b, "true", 4); break;
    case J_STR: dstr(b, v->s); break;
    case J_NUM:
        if (v->isint && v->n > -9e15 && v->n < 9e15) snprintf(num, sizeof num, "%lld", (long long)v->n);
        else {
            snprintf(num, sizeof num, "%.15g", v->n);
            if (strtod(num, NULL) != v->n) snprintf(num, sizeof num, "%.17g", v->n);
            if (!strpbrk(num, ".eEn")) strcat(num, ".0");
        }
        bput(b, num, strlen(num)); break;
    default:
        bputc(b, v->t == J_OBJ ? '{' : '[');
        for (e = v->c; e; e = e->next) {
            if (e != v->c) bputc(b, ',');
            if (v->t == J_OBJ) { dstr(b, e->k ? e->k : ""); bputc(b, ':'); }
            dval(b, e);
        }
        bputc(b, v->t == J_OBJ ? '}' : ']');
    }
}

char *j_dump(const J *v) { B b = {0}; bput(&b, "", 0); if (v) dval(&b, v); return b.b; }

J *j_get(const J *o, const char *key) {
    J *e;
    if (!o || o->t != J_OBJ) return NULL;
    for (e = o->c; e; e = e->next) if (e->k && !strcmp(e->k, key)) return e;
    return NULL;
}
const char *j_str(const J *o, const char *key, const char *def) { J *v = j_get(o, key); return v && v->t == J_STR ? v->s : def; }
double j_num(const J *o, const char *key, double def) { J *v = j_get(o, key); return v && v->t == J_NUM ? v->n : def; }
int j_bool(const J *o, const char *key, int def) {
    J *v = j_get(o, key);
    if (!v) return def;
    return v->t == J_TRUE || (v->t == J_NUM && v->n != 0) || (v->t == J_STR && !strcmp(v->s, "true"));
}

J *j_set(J *o, const char *key, J *val) {
    J **pp;
    char *k = strdup(key);
    for (pp = &o->c; *pp; pp = &(*pp)->next)
        if ((*pp)->k && !strcmp((*pp)->k, key)) {
            J *old = *pp; val->next = old->next; old->next = NULL; j_free(old); break;
        }
    free(val->k); val->k = k; *pp = val;
    return o;
}

J *j_push(J *a, J *val) { J **pp = &a->c; while (*pp) pp = &(*pp)->next; *pp = val; return a; }
