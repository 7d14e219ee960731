/*
 * STAND-IN for MAPI32.DLL (Outlook's MAPI subsystem), which can't run here.
 *
 * It holds only what JaltaTia.MAPI (005) calls: the flat functions it imports, and the MAPI
 * objects it calls through, as IUnknown-based vtables (session, profile admin, service admin,
 * message store, folder, table, message, attachment, stream). Layouts are those of 64-bit MAPI.
 *
 * A store lives in memory as a tree of folders, messages and attachments, each a bag of
 * properties. A store named by a .pst path is kept in a plain file of this stand-in's own format
 * ("MAPISTUB"), written by SaveChanges; the default profile's store lives in memory only.
 * Objects are not transacted: changes reach the store at once, SaveChanges writes the file.
 *
 * MapiStub_CreateMessage / MapiStub_AddAttachment / MapiStub_GetAttachmentData let a host (the
 * Outlook stand-in, the tests) make a message with attachments and hand out their IUnknown*.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint32_t ULONG;
typedef uint16_t WCHAR;

#define S_OK 0
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define STG_E_ACCESSDENIED ((HRESULT)0x80030005)
#define MAPI_E_NO_SUPPORT ((HRESULT)0x80040102)
#define MAPI_E_NOT_FOUND ((HRESULT)0x8004010F)
#define MAPI_E_LOGON_FAILED ((HRESULT)0x80040111)
#define MAPI_E_CORRUPT_DATA ((HRESULT)0x8004011B)
#define MAPI_E_NO_ACCESS ((HRESULT)0x80070005)
#define MAPI_E_INVALID_PARAMETER ((HRESULT)0x80070057)
#define MAPI_W_ERRORS_RETURNED ((HRESULT)0x00040380)

#define PROP_TYPE(t) ((t) & 0xFFFF)
#define PROP_ID(t) ((t) >> 16)
#define PROP_TAG(type, id) (((ULONG)(id) << 16) | (type))

enum { PT_UNSPECIFIED = 0, PT_I2 = 2, PT_LONG = 3, PT_R4 = 4, PT_DOUBLE = 5, PT_CURRENCY = 6,
	PT_APPTIME = 7, PT_ERROR = 0xA, PT_BOOLEAN = 0xB, PT_I8 = 0x14, PT_STRING8 = 0x1E,
	PT_UNICODE = 0x1F, PT_SYSTIME = 0x40, PT_CLSID = 0x48, PT_BINARY = 0x102 };

#define PR_ENTRYID 0x0FFF0102
#define PR_OBJECT_TYPE 0x0FFE0003
#define PR_DISPLAY_NAME 0x3001001E
#define PR_DEFAULT_STORE 0x3400000B
#define PR_SUBFOLDERS 0x360A000B
#define PR_HASATTACH 0x0E1B000B
#define PR_MESSAGE_SIZE 0x0E080003
#define PR_ATTACH_SIZE 0x0E200003
#define PR_ATTACH_NUM 0x0E210003
#define PR_ATTACH_DATA_BIN 0x37010102
#define PR_ATTACH_FILENAME 0x3704001E
#define PR_ATTACH_METHOD 0x37050003
#define PR_ATTACH_LONG_FILENAME 0x3707001E
#define PR_ATTACH_FLAGS 0x37140003
#define PR_SERVICE_NAME 0x3D09001E
#define PR_SERVICE_UID 0x3D0C0102
#define PR_PST_PATH 0x6700001E

#define MAPI_MODIFY 0x1
#define MAPI_CREATE 0x2
#define MAPI_LOGON_UI 0x1
#define MAPI_USE_DEFAULT 0x40
#define ATTACH_BY_VALUE 1
enum { MAPI_STORE = 1, MAPI_FOLDER = 3, MAPI_MESSAGE = 5, MAPI_ATTACH = 7 };

typedef struct { ULONG cb; uint8_t *lpb; } SBinary;
typedef struct {
	ULONG ulPropTag;
	ULONG dwAlignPad;
	union { int16_t i; int32_t l; uint16_t b; int64_t li; double dbl; char *lpszA; WCHAR *lpszW;
		SBinary bin; uint8_t *lpguid; int32_t err; } Value;
} SPropValue;
typedef struct { ULONG cValues; ULONG aulPropTag[1]; } SPropTagArray;
typedef struct { ULONG ulAdrEntryPad; ULONG cValues; SPropValue *lpProps; } SRow;
typedef struct { ULONG cRows; SRow aRow[1]; } SRowSet;
typedef struct { uint8_t *lpguid; ULONG ulKind; union { int32_t lID; WCHAR *lpwstrName; } Kind; } MAPINAMEID;
typedef struct { void *pwcsName; ULONG type; uint64_t cbSize; uint8_t rest[56]; } STATSTG;

/* ---- memory ---- */

HRESULT MAPIAllocateBuffer(ULONG cb, void **pp)
{
	*pp = calloc(1, cb ? cb : 1);
	return *pp ? S_OK : (HRESULT)0x8007000E;
}

ULONG MAPIFreeBuffer(void *p)
{
	free(p);
	return 0;
}

/* operator new / delete that 005 imports from the C++ runtime (mapped by dllentry) */
void *MapiStub_New(ULONG cb) { return malloc(cb ? cb : 1); }
void MapiStub_Delete(void *p) { free(p); }

/* ---- property bags ---- */

typedef struct { ULONG tag; ULONG cb; uint8_t *data; } pval;
typedef struct { int n, cap; pval *v; } bag;

static pval *bag_find(const bag *b, ULONG id)
{
	for (int i = 0; i < b->n; i++)
		if (PROP_ID(b->v[i].tag) == id)
			return &b->v[i];
	return NULL;
}

static void bag_put(bag *b, ULONG tag, const void *data, ULONG cb)
{
	pval *p = bag_find(b, PROP_ID(tag));
	if (!p) {
		if (b->n == b->cap) {
			b->cap = b->cap ? b->cap * 2 : 8;
			b->v = realloc(b->v, b->cap * sizeof(pval));
		}
		p = &b->v[b->n++];
	} else
		free(p->data);
	p->tag = tag;
	p->cb = cb;
	p->data = malloc(cb ? cb : 1);
	memcpy(p->data, data, cb);
}

static void put_long(bag *b, ULONG tag, int32_t v) { bag_put(b, tag, &v, 4); }
static void put_str(bag *b, ULONG tag, const char *s) { bag_put(b, tag, s, strlen(s) + 1); }

static void bag_copy(bag *dst, const bag *src)
{
	for (int i = 0; i < src->n; i++)
		bag_put(dst, src->v[i].tag, src->v[i].data, src->v[i].cb);
}

static void bag_free(bag *b)
{
	for (int i = 0; i < b->n; i++)
		free(b->v[i].data);
	free(b->v);
	b->v = NULL;
	b->n = b->cap = 0;
}

static size_t wlen(const WCHAR *w)
{
	size_t n = 0;
	while (w[n])
		n++;
	return n;
}

/* the bytes that a SPropValue holds, as the bag keeps them */
static int spv_bytes(const SPropValue *v, const void **src, ULONG *cb)
{
	switch (PROP_TYPE(v->ulPropTag)) {
	case PT_I2: case PT_BOOLEAN: *src = &v->Value; *cb = 2; return 1;
	case PT_LONG: case PT_R4: case PT_ERROR: *src = &v->Value; *cb = 4; return 1;
	case PT_DOUBLE: case PT_CURRENCY: case PT_APPTIME: case PT_I8: case PT_SYSTIME:
		*src = &v->Value; *cb = 8; return 1;
	case PT_STRING8: *src = v->Value.lpszA; *cb = strlen(v->Value.lpszA) + 1; return 1;
	case PT_UNICODE: *src = v->Value.lpszW; *cb = (wlen(v->Value.lpszW) + 1) * 2; return 1;
	case PT_BINARY: *src = v->Value.bin.lpb; *cb = v->Value.bin.cb; return 1;
	case PT_CLSID: *src = v->Value.lpguid; *cb = 16; return 1;
	}
	return 0;
}

/* finds the stored value for a requested tag; the type may be unspecified, and strings convert */
static pval *resolve(const bag *b, ULONG tag, ULONG *type)
{
	pval *p = bag_find(b, PROP_ID(tag));
	if (!p)
		return NULL;
	ULONG want = PROP_TYPE(tag), have = PROP_TYPE(p->tag);
	if (want == PT_UNSPECIFIED)
		want = have;
	if (want != have && !((want == PT_STRING8 || want == PT_UNICODE) && (have == PT_STRING8 || have == PT_UNICODE)))
		return NULL;
	*type = want;
	return p;
}

static size_t extra_size(const pval *p, ULONG type)
{
	size_t n;
	switch (type) {
	case PT_STRING8: n = PROP_TYPE(p->tag) == PT_UNICODE ? p->cb / 2 : p->cb; break;
	case PT_UNICODE: n = PROP_TYPE(p->tag) == PT_STRING8 ? p->cb * 2 : p->cb; break;
	case PT_BINARY: case PT_CLSID: n = p->cb; break;
	default: return 0;
	}
	return (n + 7) & ~(size_t)7;
}

static void fill_value(SPropValue *d, const pval *p, ULONG type, uint8_t **extra)
{
	d->ulPropTag = PROP_TAG(type, PROP_ID(p->tag));
	d->dwAlignPad = 0;
	memset(&d->Value, 0, sizeof d->Value);
	uint8_t *x = *extra;
	switch (type) {
	case PT_STRING8:
		if (PROP_TYPE(p->tag) == PT_UNICODE)
			for (ULONG i = 0; i < p->cb / 2; i++) {
				WCHAR c = ((WCHAR *)p->data)[i];
				x[i] = c < 0x100 ? (uint8_t)c : '?';
			}
		else
			memcpy(x, p->data, p->cb);
		d->Value.lpszA = (char *)x;
		break;
	case PT_UNICODE:
		if (PROP_TYPE(p->tag) == PT_STRING8)
			for (ULONG i = 0; i < p->cb; i++)
				((WCHAR *)x)[i] = (uint8_t)p->data[i];
		else
			memcpy(x, p->data, p->cb);
		d->Value.lpszW = (WCHAR *)x;
		break;
	case PT_BINARY:
		memcpy(x, p->data, p->cb);
		d->Value.bin.cb = p->cb;
		d->Value.bin.lpb = x;
		break;
	case PT_CLSID:
		memcpy(x, p->data, 16);
		d->Value.lpguid = x;
		break;
	default:
		memcpy(&d->Value, p->data, p->cb <= 8 ? p->cb : 8);
	}
	*extra += extra_size(p, type);
}

/* the values of the tags asked for (all when tags is NULL), in one MAPI buffer */
static HRESULT flatten(const bag *b, const SPropTagArray *tags, ULONG *pc, SPropValue **out)
{
	ULONG n = tags ? tags->cValues : (ULONG)b->n, type;
	size_t size = n * sizeof(SPropValue);
	HRESULT hr = S_OK;
	for (ULONG i = 0; i < n; i++) {
		pval *p = tags ? resolve(b, tags->aulPropTag[i], &type) : &b->v[i];
		if (!tags)
			type = PROP_TYPE(p->tag);
		if (p)
			size += extra_size(p, type);
	}
	SPropValue *v;
	MAPIAllocateBuffer(size, (void **)&v);
	uint8_t *extra = (uint8_t *)(v + n);
	for (ULONG i = 0; i < n; i++) {
		pval *p = tags ? resolve(b, tags->aulPropTag[i], &type) : &b->v[i];
		if (!tags)
			type = PROP_TYPE(p->tag);
		if (p)
			fill_value(&v[i], p, type, &extra);
		else {
			v[i].ulPropTag = PROP_TAG(PT_ERROR, PROP_ID(tags->aulPropTag[i]));
			v[i].Value.err = MAPI_E_NOT_FOUND;
			hr = MAPI_W_ERRORS_RETURNED;
		}
	}
	*pc = n;
	*out = v;
	return hr;
}

/* ---- stores: trees of folders, messages and attachments ---- */

typedef struct node node;
struct node {
	int type; /* MAPI_FOLDER, MAPI_MESSAGE, MAPI_ATTACH */
	ULONG id;
	bag props;
	node *parent;
	int nkids;
	node **kids;
};

typedef struct { uint8_t guid[16]; ULONG kind; int32_t lid; WCHAR *name; } namedprop;

typedef struct store store;
struct store {
	char *path; /* NULL: the default store, in memory */
	int refs;
	ULONG next_id;
	node *root;
	int nnamed;
	namedprop *named;
	store *next;
};

static store *g_stores;
/* Mono releases COM objects from its finalizer thread: the store list and counts are locked */
static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;

static node *node_add(store *st, node *parent, int type)
{
	node *n = calloc(1, sizeof(node));
	n->type = type;
	n->id = st->next_id++;
	n->parent = parent;
	if (parent) {
		parent->kids = realloc(parent->kids, (parent->nkids + 1) * sizeof(node *));
		parent->kids[parent->nkids++] = n;
	}
	return n;
}

static void node_free(node *n)
{
	for (int i = 0; i < n->nkids; i++)
		node_free(n->kids[i]);
	free(n->kids);
	bag_free(&n->props);
	free(n);
}

static node *node_by_id(node *n, ULONG id)
{
	if (n->id == id)
		return n;
	for (int i = 0; i < n->nkids; i++) {
		node *f = node_by_id(n->kids[i], id);
		if (f)
			return f;
	}
	return NULL;
}

static void w32(FILE *f, ULONG v) { fwrite(&v, 4, 1, f); }
static int r32(FILE *f, ULONG *v) { return fread(v, 4, 1, f) == 1; }

static void save_node(FILE *f, const node *n)
{
	w32(f, n->type);
	w32(f, n->id);
	w32(f, n->props.n);
	for (int i = 0; i < n->props.n; i++) {
		w32(f, n->props.v[i].tag);
		w32(f, n->props.v[i].cb);
		fwrite(n->props.v[i].data, 1, n->props.v[i].cb, f);
	}
	w32(f, n->nkids);
	for (int i = 0; i < n->nkids; i++)
		save_node(f, n->kids[i]);
}

static HRESULT store_save(store *st)
{
	if (!st->path)
		return S_OK;
	FILE *f = fopen(st->path, "wb");
	if (!f)
		return MAPI_E_NO_ACCESS;
	fwrite("MAPISTUB", 1, 8, f);
	w32(f, st->next_id);
	w32(f, st->nnamed);
	for (int i = 0; i < st->nnamed; i++) {
		namedprop *np = &st->named[i];
		fwrite(np->guid, 1, 16, f);
		w32(f, np->kind);
		w32(f, np->lid);
		ULONG len = np->name ? wlen(np->name) : 0;
		w32(f, len);
		fwrite(np->name, 2, len, f);
	}
	save_node(f, st->root);
	fclose(f);
	return S_OK;
}

static node *load_node(FILE *f, node *parent)
{
	ULONG type, id, n, tag, cb;
	if (!r32(f, &type) || !r32(f, &id) || !r32(f, &n))
		return NULL;
	node *nd = calloc(1, sizeof(node));
	nd->type = type;
	nd->id = id;
	nd->parent = parent;
	for (ULONG i = 0; i < n; i++) {
		if (!r32(f, &tag) || !r32(f, &cb))
			goto bad;
		uint8_t *d = malloc(cb ? cb : 1);
		if (fread(d, 1, cb, f) != cb) {
			free(d);
			goto bad;
		}
		bag_put(&nd->props, tag, d, cb);
		free(d);
	}
	if (!r32(f, &n))
		goto bad;
	for (ULONG i = 0; i < n; i++) {
		node *k = load_node(f, nd);
		if (!k)
			goto bad;
		nd->kids = realloc(nd->kids, (nd->nkids + 1) * sizeof(node *));
		nd->kids[nd->nkids++] = k;
	}
	return nd;
bad:
	node_free(nd);
	return NULL;
}

static int store_load(store *st)
{
	FILE *f = fopen(st->path, "rb");
	char magic[8];
	ULONG n, len;
	if (!f)
		return 0;
	int ok = fread(magic, 1, 8, f) == 8 && !memcmp(magic, "MAPISTUB", 8) && r32(f, &st->next_id) && r32(f, &n);
	for (ULONG i = 0; ok && i < n; i++) {
		st->named = realloc(st->named, (st->nnamed + 1) * sizeof(namedprop));
		namedprop *np = &st->named[st->nnamed++];
		memset(np, 0, sizeof *np);
		ok = fread(np->guid, 1, 16, f) == 16 && r32(f, &np->kind) && r32(f, (ULONG *)&np->lid) && r32(f, &len);
		if (ok && np->kind == 1) {
			np->name = calloc(len + 1, 2);
			ok = fread(np->name, 2, len, f) == len;
		}
	}
	if (ok)
		ok = (st->root = load_node(f, NULL)) != NULL;
	fclose(f);
	return ok;
}

static void store_free(store *st)
{
	if (st->root)
		node_free(st->root);
	for (int i = 0; i < st->nnamed; i++)
		free(st->named[i].name);
	free(st->named);
	free(st->path);
	free(st);
}

static void store_unref(store *st)
{
	pthread_mutex_lock(&g_lock);
	int last = --st->refs == 0;
	if (last)
		for (store **pp = &g_stores; *pp; pp = &(*pp)->next)
			if (*pp == st) {
				*pp = st->next;
				break;
			}
	pthread_mutex_unlock(&g_lock);
	if (last)
		store_free(st);
}

/* the live store of this path (NULL: the default store), else loaded from its file, else new */
static HRESULT store_open(const char *path, store **out)
{
	pthread_mutex_lock(&g_lock);
	for (store *s = g_stores; s; s = s->next)
		if ((!path && !s->path) || (path && s->path && !strcmp(path, s->path))) {
			s->refs++;
			*out = s;
			pthread_mutex_unlock(&g_lock);
			return S_OK;
		}
	pthread_mutex_unlock(&g_lock);
	store *st = calloc(1, sizeof(store));
	st->refs = 1;
	st->next_id = 1;
	st->path = path ? strdup(path) : NULL;
	FILE *f = path ? fopen(path, "rb") : NULL;
	if (f) {
		fclose(f);
		if (!store_load(st)) {
			store_free(st);
			return MAPI_E_CORRUPT_DATA;
		}
	} else {
		st->root = node_add(st, NULL, MAPI_FOLDER);
		node *top = node_add(st, st->root, MAPI_FOLDER);
		put_str(&top->props, PR_DISPLAY_NAME, "Top of Personal Folders");
		if (store_save(st) != S_OK) {
			store_free(st);
			return MAPI_E_NO_ACCESS;
		}
	}
	pthread_mutex_lock(&g_lock);
	st->next = g_stores;
	g_stores = st;
	pthread_mutex_unlock(&g_lock);
	*out = st;
	return S_OK;
}

/* ---- objects ---- */

enum { K_SESSION, K_PROFADMIN, K_SVCADMIN, K_STORE, K_FOLDER, K_MESSAGE, K_ATTACH, K_TABLE, K_STREAM };

typedef struct profile profile;
struct profile {
	char *name;
	char *service; /* "MSUPST MS" once created */
	uint8_t uid[16];
	char *pst_path;
	profile *next;
};
static profile *g_profiles;

typedef struct mobj {
	void **vtbl;
	int refs;
	int kind;
	store *st;      /* store, folder, message, attachment, stream */
	node *n;        /* folder, message, attachment, stream (the owner of the property) */
	profile *prof;  /* session (NULL: default profile), service admin */
	ULONG tag;      /* stream: the property */
	int writable;   /* stream */
	uint64_t pos;   /* stream */
	int nrows;      /* table */
	bag *rows;
	SPropTagArray *cols;
	int cursor;
} mobj;

static void *vt_session[32], *vt_profadmin[32], *vt_svcadmin[32], *vt_store[32], *vt_folder[32],
	*vt_message[32], *vt_attach[32], *vt_table[32], *vt_stream[32];
static void **vtables[] = { vt_session, vt_profadmin, vt_svcadmin, vt_store, vt_folder, vt_message,
	vt_attach, vt_table, vt_stream };
static void init_vtables(void);

static mobj *mk(int kind, store *st, node *n)
{
	init_vtables();
	mobj *o = calloc(1, sizeof(mobj));
	o->vtbl = vtables[kind];
	o->refs = 1;
	o->kind = kind;
	o->st = st;
	o->n = n;
	if (st) {
		pthread_mutex_lock(&g_lock);
		st->refs++;
		pthread_mutex_unlock(&g_lock);
	}
	return o;
}

typedef HRESULT (*release_fn)(void *);

/* IUnknown */

static const uint8_t iid_tail[8] = { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };

static HRESULT QueryInterface(mobj *o, const uint8_t *riid, void **ppv)
{
	static const ULONG ids[][4] = {
		/* IMAPISession, IProfAdmin, IMsgServiceAdmin, IMsgStore, IMAPIFolder, IMessage, IAttachment, IMAPITable, IStream */
		{ 0x00020300 }, { 0x0002031C }, { 0x0002031D }, { 0x00020306, 0x00020303 },
		{ 0x0002030C, 0x0002030B, 0x00020303 }, { 0x00020307, 0x00020303 }, { 0x00020308, 0x00020303 },
		{ 0x00020301 }, { 0x0000000C } };
	ULONG d1;
	memcpy(&d1, riid, 4);
	*ppv = NULL;
	if (memcmp(riid + 4, "\0\0\0\0", 4) || memcmp(riid + 8, iid_tail, 8))
		return E_NOINTERFACE;
	int ok = d1 == 0;
	for (int i = 0; i < 4 && !ok; i++)
		ok = ids[o->kind][i] && ids[o->kind][i] == d1;
	if (!ok)
		return E_NOINTERFACE;
	__atomic_add_fetch(&o->refs, 1, __ATOMIC_SEQ_CST);
	*ppv = o;
	return S_OK;
}

static ULONG AddRef(mobj *o) { return __atomic_add_fetch(&o->refs, 1, __ATOMIC_SEQ_CST); }

static ULONG Release(mobj *o)
{
	ULONG left = __atomic_sub_fetch(&o->refs, 1, __ATOMIC_SEQ_CST);
	if (left > 0)
		return left;
	for (int i = 0; i < o->nrows; i++)
		bag_free(&o->rows[i]);
	free(o->rows);
	free(o->cols);
	if (o->st)
		store_unref(o->st);
	free(o);
	return 0;
}

static HRESULT NotImplemented(void) { return MAPI_E_NO_SUPPORT; }

ULONG UlRelease(void *p)
{
	if (!p)
		return 0;
	return ((ULONG (*)(void *))(*(void ***)p)[2])(p);
}

/* IMAPIProp */

static void put_entryid(bag *b, ULONG type, ULONG num)
{
	ULONG eid[3] = { 0, type, num };
	bag_put(b, PR_ENTRYID, eid, sizeof eid);
}

static ULONG data_size(const node *n)
{
	pval *d = bag_find(&n->props, PROP_ID(PR_ATTACH_DATA_BIN));
	ULONG size = d ? d->cb : 0;
	for (int i = 0; i < n->nkids; i++)
		size += data_size(n->kids[i]);
	return size;
}

/* the properties of an object: its own and those MAPI computes */
static void props_of(const store *st, const node *n, bag *b)
{
	if (!n) {
		put_str(b, PR_DISPLAY_NAME, st->path ? "Personal Folders" : "Mailbox");
		put_entryid(b, MAPI_STORE, 0);
		put_long(b, PR_OBJECT_TYPE, MAPI_STORE);
		return;
	}
	bag_copy(b, &n->props);
	put_entryid(b, n->type, n->id);
	put_long(b, PR_OBJECT_TYPE, n->type);
	uint16_t any = 0;
	for (int i = 0; i < n->nkids; i++)
		any |= n->kids[i]->type == (n->type == MAPI_FOLDER ? MAPI_FOLDER : MAPI_ATTACH);
	if (n->type == MAPI_FOLDER)
		bag_put(b, PR_SUBFOLDERS, &any, 2);
	if (n->type == MAPI_MESSAGE) {
		bag_put(b, PR_HASATTACH, &any, 2);
		put_long(b, PR_MESSAGE_SIZE, data_size(n));
	}
	if (n->type == MAPI_ATTACH)
		put_long(b, PR_ATTACH_SIZE, data_size(n));
}

static HRESULT SaveChanges(mobj *o, ULONG flags) { return store_save(o->st); }

static HRESULT GetProps(mobj *o, SPropTagArray *tags, ULONG flags, ULONG *pc, SPropValue **props)
{
	bag b = { 0 };
	props_of(o->st, o->n, &b);
	HRESULT hr = flatten(&b, tags, pc, props);
	bag_free(&b);
	return hr;
}

static HRESULT SetProps(mobj *o, ULONG n, SPropValue *vals, void **problems)
{
	if (problems)
		*problems = NULL;
	if (!o->n)
		return MAPI_E_NO_ACCESS;
	for (ULONG i = 0; i < n; i++) {
		const void *src;
		ULONG cb;
		if (!spv_bytes(&vals[i], &src, &cb))
			return MAPI_E_NO_SUPPORT;
		bag_put(&o->n->props, vals[i].ulPropTag, src, cb);
	}
	return S_OK;
}

static HRESULT OpenProperty(mobj *o, ULONG tag, const uint8_t *iid, ULONG options, ULONG flags, void **out)
{
	ULONG d1;
	memcpy(&d1, iid, 4);
	*out = NULL;
	if (d1 != 0x0000000C || PROP_TYPE(tag) != PT_BINARY || !o->n)
		return MAPI_E_NO_SUPPORT;
	pval *p = bag_find(&o->n->props, PROP_ID(tag));
	if (!p && !(flags & MAPI_CREATE))
		return MAPI_E_NOT_FOUND;
	if (flags & MAPI_CREATE)
		bag_put(&o->n->props, tag, "", 0);
	mobj *s = mk(K_STREAM, o->st, o->n);
	s->tag = tag;
	s->writable = (flags & MAPI_MODIFY) != 0;
	*out = s;
	return S_OK;
}

static int guid_eq(const uint8_t *a, const uint8_t *b) { return !memcmp(a, b, 16); }

static HRESULT GetIDsFromNames(mobj *o, ULONG n, MAPINAMEID **names, ULONG flags, SPropTagArray **out)
{
	store *st = o->st;
	HRESULT hr = S_OK;
	if (!n || !names)
		return MAPI_E_NO_SUPPORT;
	SPropTagArray *t;
	MAPIAllocateBuffer(4 + 4 * n, (void **)&t);
	t->cValues = n;
	for (ULONG i = 0; i < n; i++) {
		MAPINAMEID *nm = names[i];
		int found = -1;
		for (int j = 0; j < st->nnamed && found < 0; j++) {
			namedprop *np = &st->named[j];
			if (guid_eq(np->guid, nm->lpguid) && np->kind == nm->ulKind &&
				(nm->ulKind == 0 ? np->lid == nm->Kind.lID :
				 wlen(np->name) == wlen(nm->Kind.lpwstrName) && !memcmp(np->name, nm->Kind.lpwstrName, wlen(np->name) * 2)))
				found = j;
		}
		if (found < 0 && (flags & MAPI_CREATE) && st->nnamed < 0x7FFE) {
			st->named = realloc(st->named, (st->nnamed + 1) * sizeof(namedprop));
			namedprop *np = &st->named[st->nnamed];
			memset(np, 0, sizeof *np);
			memcpy(np->guid, nm->lpguid, 16);
			np->kind = nm->ulKind;
			if (nm->ulKind == 0)
				np->lid = nm->Kind.lID;
			else {
				size_t len = wlen(nm->Kind.lpwstrName);
				np->name = calloc(len + 1, 2);
				memcpy(np->name, nm->Kind.lpwstrName, len * 2);
			}
			found = st->nnamed++;
		}
		if (found < 0) {
			t->aulPropTag[i] = PROP_TAG(PT_ERROR, 0);
			hr = MAPI_W_ERRORS_RETURNED;
		} else
			t->aulPropTag[i] = PROP_TAG(PT_UNSPECIFIED, 0x8000 + found);
	}
	*out = t;
	return hr;
}

/* the flat helpers over any IMAPIProp, through its vtable */

HRESULT HrGetOneProp(void *prop, ULONG tag, SPropValue **out)
{
	SPropTagArray tags = { 1, { tag } };
	ULONG count;
	HRESULT hr = ((HRESULT (*)(void *, SPropTagArray *, ULONG, ULONG *, SPropValue **))(*(void ***)prop)[5])(prop, &tags, 0, &count, out);
	if (hr < 0)
		return hr;
	if (PROP_TYPE((*out)->ulPropTag) == PT_ERROR) {
		hr = (*out)->Value.err;
		MAPIFreeBuffer(*out);
		*out = NULL;
		return hr;
	}
	return S_OK;
}

HRESULT HrSetOneProp(void *prop, SPropValue *value)
{
	void *problems = NULL;
	HRESULT hr = ((HRESULT (*)(void *, ULONG, SPropValue *, void **))(*(void ***)prop)[8])(prop, 1, value, &problems);
	MAPIFreeBuffer(problems);
	return hr;
}

/* tables */

static mobj *table_of_kids(store *st, node *n, int type)
{
	mobj *t = mk(K_TABLE, NULL, NULL);
	for (int i = 0; i < n->nkids; i++)
		if (n->kids[i]->type == type) {
			t->rows = realloc(t->rows, (t->nrows + 1) * sizeof(bag));
			memset(&t->rows[t->nrows], 0, sizeof(bag));
			props_of(st, n->kids[i], &t->rows[t->nrows++]);
		}
	return t;
}

static HRESULT SetColumns(mobj *t, SPropTagArray *cols, ULONG flags)
{
	free(t->cols);
	t->cols = NULL;
	if (cols) {
		t->cols = malloc(4 + 4 * cols->cValues);
		memcpy(t->cols, cols, 4 + 4 * cols->cValues);
	}
	return S_OK;
}

static HRESULT SeekRow(mobj *t, ULONG bookmark, int32_t count, int32_t *sought)
{
	int from = bookmark == 0 ? 0 : bookmark == 2 ? t->nrows : t->cursor; /* BOOKMARK_BEGINNING, _END, _CURRENT */
	int to = from + count;
	to = to < 0 ? 0 : to > t->nrows ? t->nrows : to;
	if (sought)
		*sought = to - from;
	t->cursor = to;
	return S_OK;
}

static HRESULT QueryRows(mobj *t, int32_t count, ULONG flags, SRowSet **out)
{
	int n = t->nrows - t->cursor;
	if (count < n)
		n = count < 0 ? 0 : count;
	SRowSet *rs;
	MAPIAllocateBuffer(sizeof(SRowSet) + (n ? n - 1 : 0) * sizeof(SRow), (void **)&rs);
	rs->cRows = n;
	for (int i = 0; i < n; i++)
		flatten(&t->rows[t->cursor + i], t->cols, &rs->aRow[i].cValues, &rs->aRow[i].lpProps);
	t->cursor += n;
	*out = rs;
	return S_OK;
}

void FreeProws(SRowSet *rows)
{
	if (!rows)
		return;
	for (ULONG i = 0; i < rows->cRows; i++)
		MAPIFreeBuffer(rows->aRow[i].lpProps);
	MAPIFreeBuffer(rows);
}

HRESULT HrQueryAllRows(void *table, SPropTagArray *tags, void *restriction, void *sort, int32_t max, SRowSet **rows)
{
	void **vt = *(void ***)table;
	HRESULT hr;
	*rows = NULL;
	if (restriction || sort)
		return MAPI_E_NO_SUPPORT;
	if (tags && (hr = ((HRESULT (*)(void *, SPropTagArray *, ULONG))vt[7])(table, tags, 0)) < 0)
		return hr;
	if ((hr = ((HRESULT (*)(void *, ULONG, int32_t, int32_t *))vt[10])(table, 0, 0, NULL)) < 0)
		return hr;
	return ((HRESULT (*)(void *, int32_t, ULONG, SRowSet **))vt[19])(table, max > 0 ? max : 0x7FFFFFFF, 0, rows);
}

/* containers: store, folder, message */

static HRESULT open_node(mobj *o, ULONG cb, const ULONG *eid, ULONG *objtype, void **out)
{
	node *n = o->st->root;
	*out = NULL;
	if (cb) {
		if (cb != 12 || eid[1] == MAPI_STORE || !(n = node_by_id(o->st->root, eid[2])))
			return MAPI_E_NOT_FOUND;
	}
	if (objtype)
		*objtype = n->type;
	*out = mk(n->type == MAPI_FOLDER ? K_FOLDER : n->type == MAPI_MESSAGE ? K_MESSAGE : K_ATTACH, o->st, n);
	return S_OK;
}

static HRESULT StoreOpenEntry(mobj *o, ULONG cb, ULONG *eid, void *iid, ULONG flags, ULONG *objtype, void **out)
{
	return open_node(o, cb, eid, objtype, out);
}

static HRESULT GetContentsTable(mobj *o, ULONG flags, void **out)
{
	*out = table_of_kids(o->st, o->n, MAPI_MESSAGE);
	return S_OK;
}

static HRESULT GetHierarchyTable(mobj *o, ULONG flags, void **out)
{
	*out = table_of_kids(o->st, o->n, MAPI_FOLDER);
	return S_OK;
}

static HRESULT GetAttachmentTable(mobj *o, ULONG flags, void **out)
{
	*out = table_of_kids(o->st, o->n, MAPI_ATTACH);
	return S_OK;
}

static HRESULT OpenAttach(mobj *o, ULONG num, void *iid, ULONG flags, void **out)
{
	*out = NULL;
	for (int i = 0; i < o->n->nkids; i++) {
		pval *p = bag_find(&o->n->kids[i]->props, PROP_ID(PR_ATTACH_NUM));
		if (o->n->kids[i]->type == MAPI_ATTACH && p && *(ULONG *)p->data == num) {
			*out = mk(K_ATTACH, o->st, o->n->kids[i]);
			return S_OK;
		}
	}
	return MAPI_E_NOT_FOUND;
}

/* streams over a binary property */

static pval *stream_value(mobj *s) { return bag_find(&s->n->props, PROP_ID(s->tag)); }

static HRESULT StreamRead(mobj *s, void *pv, ULONG cb, ULONG *read)
{
	pval *p = stream_value(s);
	ULONG n = 0;
	if (p && s->pos < p->cb) {
		n = p->cb - s->pos < cb ? (ULONG)(p->cb - s->pos) : cb;
		memcpy(pv, p->data + s->pos, n);
	}
	s->pos += n;
	if (read)
		*read = n;
	return S_OK;
}

static HRESULT StreamWrite(mobj *s, const void *pv, ULONG cb, ULONG *written)
{
	if (!s->writable)
		return STG_E_ACCESSDENIED;
	pval *p = stream_value(s);
	if (s->pos + cb > p->cb) {
		p->data = realloc(p->data, s->pos + cb);
		if (s->pos > p->cb)
			memset(p->data + p->cb, 0, s->pos - p->cb);
		p->cb = s->pos + cb;
	}
	memcpy(p->data + s->pos, pv, cb);
	s->pos += cb;
	if (written)
		*written = cb;
	return S_OK;
}

static HRESULT StreamSeek(mobj *s, int64_t move, ULONG origin, uint64_t *newpos)
{
	pval *p = stream_value(s);
	int64_t base = origin == 0 ? 0 : origin == 1 ? (int64_t)s->pos : (int64_t)(p ? p->cb : 0);
	if (base + move < 0)
		return MAPI_E_INVALID_PARAMETER;
	s->pos = base + move;
	if (newpos)
		*newpos = s->pos;
	return S_OK;
}

static HRESULT StreamSetSize(mobj *s, uint64_t size)
{
	if (!s->writable)
		return STG_E_ACCESSDENIED;
	pval *p = stream_value(s);
	p->data = realloc(p->data, size ? size : 1);
	if (size > p->cb)
		memset(p->data + p->cb, 0, size - p->cb);
	p->cb = size;
	return S_OK;
}

static HRESULT StreamCommit(mobj *s, ULONG flags) { return S_OK; }

static HRESULT StreamStat(mobj *s, STATSTG *st, ULONG flags)
{
	pval *p = stream_value(s);
	memset(st, 0, sizeof *st);
	st->type = 2; /* STGTY_STREAM */
	st->cbSize = p ? p->cb : 0;
	return S_OK;
}

/* profiles, services and sessions */

static profile *find_profile(const char *name)
{
	for (profile *p = g_profiles; p; p = p->next)
		if (name && !strcmp(p->name, name))
			return p;
	return NULL;
}

HRESULT MAPIAdminProfiles(ULONG flags, void **out)
{
	*out = mk(K_PROFADMIN, NULL, NULL);
	return S_OK;
}

static HRESULT CreateProfile(mobj *o, const char *name, const char *password, uintptr_t ui, ULONG flags)
{
	if (!name || !*name)
		return MAPI_E_INVALID_PARAMETER;
	if (find_profile(name))
		return MAPI_E_NO_ACCESS;
	profile *p = calloc(1, sizeof(profile));
	p->name = strdup(name);
	p->next = g_profiles;
	g_profiles = p;
	return S_OK;
}

static HRESULT DeleteProfile(mobj *o, const char *name, ULONG flags)
{
	for (profile **pp = &g_profiles; *pp; pp = &(*pp)->next)
		if (!strcmp((*pp)->name, name)) {
			profile *p = *pp;
			*pp = p->next;
			free(p->name);
			free(p->service);
			free(p->pst_path);
			free(p);
			return S_OK;
		}
	return MAPI_E_NOT_FOUND;
}

static HRESULT AdminServices(mobj *o, const char *name, const char *password, uintptr_t ui, ULONG flags, void **out)
{
	profile *p = find_profile(name);
	*out = NULL;
	if (!p)
		return MAPI_E_NOT_FOUND;
	mobj *a = mk(K_SVCADMIN, NULL, NULL);
	a->prof = p;
	*out = a;
	return S_OK;
}

static HRESULT CreateMsgService(mobj *o, const char *service, const char *display, uintptr_t ui, ULONG flags)
{
	if (!service || (strcmp(service, "MSUPST MS") && strcmp(service, "MSPST MS")))
		return MAPI_E_NOT_FOUND;
	if (o->prof->service)
		return MAPI_E_NO_SUPPORT; /* one service per profile here */
	o->prof->service = strdup(service);
	for (int i = 0; i < 16; i++)
		o->prof->uid[i] = (uint8_t)rand();
	return S_OK;
}

static HRESULT GetMsgServiceTable(mobj *o, ULONG flags, void **out)
{
	mobj *t = mk(K_TABLE, NULL, NULL);
	if (o->prof->service) {
		t->rows = calloc(1, sizeof(bag));
		t->nrows = 1;
		bag_put(&t->rows[0], PR_SERVICE_UID, o->prof->uid, 16);
		put_str(&t->rows[0], PR_SERVICE_NAME, o->prof->service);
	}
	*out = t;
	return S_OK;
}

static HRESULT ConfigureMsgService(mobj *o, const uint8_t *uid, uintptr_t ui, ULONG flags, ULONG n, SPropValue *props)
{
	if (!o->prof->service || !uid || !guid_eq(uid, o->prof->uid))
		return MAPI_E_NOT_FOUND;
	for (ULONG i = 0; i < n; i++)
		if (props[i].ulPropTag == PR_PST_PATH) {
			free(o->prof->pst_path);
			o->prof->pst_path = strdup(props[i].Value.lpszA);
		}
	return S_OK;
}

HRESULT MAPIInitialize(void *init) { return S_OK; }
void MAPIUninitialize(void) { }

HRESULT MAPILogonEx(uintptr_t ui, const char *profileName, const char *password, ULONG flags, void **out)
{
	profile *p = NULL;
	*out = NULL;
	if (profileName && *profileName) {
		if (!(p = find_profile(profileName)))
			return MAPI_E_LOGON_FAILED;
	} else if (!(flags & (MAPI_LOGON_UI | MAPI_USE_DEFAULT)))
		return MAPI_E_LOGON_FAILED;
	mobj *s = mk(K_SESSION, NULL, NULL);
	s->prof = p;
	*out = s;
	return S_OK;
}

static HRESULT GetMsgStoresTable(mobj *s, ULONG flags, void **out)
{
	mobj *t = mk(K_TABLE, NULL, NULL);
	if (!s->prof || s->prof->pst_path) {
		uint16_t yes = 1;
		t->rows = calloc(1, sizeof(bag));
		t->nrows = 1;
		put_entryid(&t->rows[0], MAPI_STORE, 0);
		put_str(&t->rows[0], PR_DISPLAY_NAME, s->prof ? "Personal Folders" : "Mailbox");
		bag_put(&t->rows[0], PR_DEFAULT_STORE, &yes, 2);
	}
	*out = t;
	return S_OK;
}

static HRESULT OpenMsgStore(mobj *s, uintptr_t ui, ULONG cb, ULONG *eid, void *iid, ULONG flags, void **out)
{
	store *st;
	HRESULT hr;
	*out = NULL;
	if (cb != 12 || eid[1] != MAPI_STORE || (s->prof && !s->prof->pst_path))
		return MAPI_E_NOT_FOUND;
	if ((hr = store_open(s->prof ? s->prof->pst_path : NULL, &st)) < 0)
		return hr;
	*out = mk(K_STORE, st, NULL);
	store_unref(st);
	return S_OK;
}

static HRESULT Logoff(mobj *s, uintptr_t ui, ULONG flags, ULONG reserved) { return S_OK; }

/* the vtables, in MAPI's slot order */

#define UNKNOWN_SLOTS [0 ... 31] = (void *)NotImplemented, [0] = (void *)QueryInterface, \
	[1] = (void *)AddRef, [2] = (void *)Release
#define PROP_SLOTS UNKNOWN_SLOTS, [4] = (void *)SaveChanges, [5] = (void *)GetProps, \
	[7] = (void *)OpenProperty, [8] = (void *)SetProps, [13] = (void *)GetIDsFromNames

static void init_vtables(void)
{
	static int done;
	if (done)
		return;
	done = 1;
	void *session[32] = { UNKNOWN_SLOTS, [4] = (void *)GetMsgStoresTable, [5] = (void *)OpenMsgStore, [17] = (void *)Logoff };
	void *profadmin[32] = { UNKNOWN_SLOTS, [5] = (void *)CreateProfile, [6] = (void *)DeleteProfile, [11] = (void *)AdminServices };
	void *svcadmin[32] = { UNKNOWN_SLOTS, [4] = (void *)GetMsgServiceTable, [5] = (void *)CreateMsgService, [9] = (void *)ConfigureMsgService };
	void *store[32] = { PROP_SLOTS, [17] = (void *)StoreOpenEntry };
	void *folder[32] = { PROP_SLOTS, [14] = (void *)GetContentsTable, [15] = (void *)GetHierarchyTable, [16] = (void *)StoreOpenEntry };
	void *message[32] = { PROP_SLOTS, [14] = (void *)GetAttachmentTable, [15] = (void *)OpenAttach };
	void *attach[32] = { PROP_SLOTS };
	void *table[32] = { UNKNOWN_SLOTS, [7] = (void *)SetColumns, [10] = (void *)SeekRow, [19] = (void *)QueryRows };
	void *stream[32] = { UNKNOWN_SLOTS, [3] = (void *)StreamRead, [4] = (void *)StreamWrite, [5] = (void *)StreamSeek,
		[6] = (void *)StreamSetSize, [8] = (void *)StreamCommit, [12] = (void *)StreamStat };
	void **src[] = { session, profadmin, svcadmin, store, folder, message, attach, table, stream };
	for (int i = 0; i < 9; i++)
		memcpy(vtables[i], src[i], sizeof session);
}

/* ---- for hosts: make a message and its attachments, read an attachment's data ---- */

/* A new message in the first folder under the root of the store of that .pst path (NULL: the
   default store, in memory). Returns its IUnknown*, with one reference. */
void *MapiStub_CreateMessage(const char *storePath)
{
	store *st;
	if (store_open(storePath, &st) < 0)
		return NULL;
	node *folder = st->root->nkids ? st->root->kids[0] : st->root;
	mobj *m = mk(K_MESSAGE, st, node_add(st, folder, MAPI_MESSAGE));
	store_save(st);
	store_unref(st);
	return m;
}

/* A new attachment by value on that message, holding the file's name and data. Returns its
   IUnknown*, with one reference. */
void *MapiStub_AddAttachment(void *message, const char *fileName, const void *data, ULONG cb, ULONG attachFlags)
{
	mobj *m = message;
	if (!m || m->kind != K_MESSAGE)
		return NULL;
	ULONG num = 0;
	for (int i = 0; i < m->n->nkids; i++) {
		pval *p = bag_find(&m->n->kids[i]->props, PROP_ID(PR_ATTACH_NUM));
		if (p && *(ULONG *)p->data >= num)
			num = *(ULONG *)p->data + 1;
	}
	node *a = node_add(m->st, m->n, MAPI_ATTACH);
	put_long(&a->props, PR_ATTACH_NUM, num);
	put_long(&a->props, PR_ATTACH_METHOD, ATTACH_BY_VALUE);
	put_long(&a->props, PR_ATTACH_FLAGS, attachFlags);
	put_str(&a->props, PR_ATTACH_FILENAME, fileName);
	put_str(&a->props, PR_ATTACH_LONG_FILENAME, fileName);
	bag_put(&a->props, PR_ATTACH_DATA_BIN, data, cb);
	store_save(m->st);
	return mk(K_ATTACH, m->st, a);
}

/* Copies up to cb bytes of the attachment's data into buffer (which may be NULL); returns the
   data's size. */
ULONG MapiStub_GetAttachmentData(void *attach, void *buffer, ULONG cb)
{
	mobj *a = attach;
	pval *p = a && a->kind == K_ATTACH ? bag_find(&a->n->props, PROP_ID(PR_ATTACH_DATA_BIN)) : NULL;
	if (!p)
		return 0;
	if (buffer)
		memcpy(buffer, p->data, p->cb < cb ? p->cb : cb);
	return p->cb;
}
