/* Stand-in for the native ZionPlugin: a small JSON tree (parse, build, serialize) used by plugin.c. */
#ifndef ZION_JSON_H
#define ZION_JSON_H
enum { J_NULL, J_FALSE, J_TRUE, J_NUM, J_STR, J_ARR, J_OBJ };
#pragma GCC visibility push(hidden)
typedef struct J { int t, isint; char *k, *s; double n; struct J *c, *next; } J;
J *j_parse(const char *text);            /* NULL on a syntax error */
char *j_dump(const J *v);                /* malloc'ed compact JSON text */
void j_free(J *v);
J *j_get(const J *obj, const char *key);  /* member of an object, or NULL */
const char *j_str(const J *obj, const char *key, const char *def);
double j_num(const J *obj, const char *key, double def);
int j_bool(const J *obj, const char *key, int def);
J *j_new(int t);
J *j_newstr(const char *s);
J *j_newnum(double n, int isint);
J *j_set(J *obj, const char *key, J *val);  /* replaces or appends; returns obj */
J *j_push(J *arr, J *val);
#pragma GCC visibility pop
#endif
