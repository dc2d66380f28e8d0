/* Stand-in helper (not a real library): waitable events that C# WaitHandles accept under Mono.
   Mono only waits on its own handles, so events are made, signalled and waited through Mono's
   internal calls (System.Threading.NativeEventCalls, WaitHandle.Wait_internal), reached through
   the embedding API of the running process. */
#define _GNU_SOURCE
#include "stub.h"
#include <dlfcn.h>

typedef void *(*fn_void)(void);
typedef void *(*fn_attach)(void *domain);
typedef void *(*fn_class)(void *image, const char *ns, const char *name);
typedef void *(*fn_method)(void *klass, const char *name, int nargs);
typedef void *(*fn_invoke)(void *method, void *obj, void **args, void **exc);
typedef void *(*fn_unbox)(void *obj);

static pthread_once_t once = PTHREAD_ONCE_INIT;
static fn_attach attach;
static fn_void root_domain, domain_get;
static fn_invoke invoke;
static fn_unbox unbox;
static void *m_create, *m_set, *m_wait;

static void *lookup(const char *cls, const char *name, int nargs)
{
    fn_void corlib = (fn_void)dlsym(RTLD_DEFAULT, "mono_get_corlib");
    fn_class klass = (fn_class)dlsym(RTLD_DEFAULT, "mono_class_from_name");
    fn_method method = (fn_method)dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    void *k = corlib && klass ? klass(corlib(), "System.Threading", cls) : NULL;
    return k && method ? method(k, name, nargs) : NULL;
}

static void init(void)
{
    attach = (fn_attach)dlsym(RTLD_DEFAULT, "mono_thread_attach");
    root_domain = (fn_void)dlsym(RTLD_DEFAULT, "mono_get_root_domain");
    domain_get = (fn_void)dlsym(RTLD_DEFAULT, "mono_domain_get");
    invoke = (fn_invoke)dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    unbox = (fn_unbox)dlsym(RTLD_DEFAULT, "mono_object_unbox");
    if (!attach || !root_domain || !domain_get || !invoke || !unbox || !root_domain()) return;
    if (!domain_get()) attach(root_domain());
    m_create = lookup("NativeEventCalls", "CreateEvent_internal", 4);
    m_set = lookup("NativeEventCalls", "SetEvent_internal", 1);
    m_wait = lookup("WaitHandle", "Wait_internal", 4);
}

/* Finds Mono once and attaches the calling thread if Mono does not know it yet; a thread Mono knows
   stays in its domain (attaching it would move it to the root domain, away from the service's). */
static int ready(void **method)
{
    pthread_once(&once, init);
    if (!*method) return 0;
    if (!domain_get()) attach(root_domain());
    return 1;
}

void *stub_mono_event_create(void)
{
    uint8_t manual = 0, initial = 0;
    int32_t err = 0;
    void *exc = NULL, *args[] = { &manual, &initial, NULL, &err };
    if (!ready(&m_create)) return NULL;
    void *r = invoke(m_create, NULL, args, &exc);
    return r && !exc ? *(void **)unbox(r) : NULL;
}

int stub_mono_event_set(void *handle)
{
    void *exc = NULL, *args[] = { &handle };
    if (!handle || !ready(&m_set)) return 0;
    void *r = invoke(m_set, NULL, args, &exc);
    return r && !exc && *(uint8_t *)unbox(r);
}

int stub_mono_event_wait(void *handle, int ms)
{
    void *handles[1] = { handle }, *exc = NULL;
    int32_t n = 1, timeout = ms;
    uint8_t all = 0;
    void *args[] = { handles, &n, &all, &timeout }; /* pointer parameters are passed as is */
    if (!handle || !ready(&m_wait)) return -1;
    void *r = invoke(m_wait, NULL, args, &exc);
    if (!r || exc) return -1;
    return *(int32_t *)unbox(r) == 0 ? 1 : 0;
}
