/* Stand-in for user32.dll and winmm.dll (Windows itself), which Mono does not have: exports the
   PostMessage, SendMessage, SendMessageTimeout and timeGetTime that the clients' DllImports call.
   Messages go to two callbacks that managed code registers with u32shim_register (they deliver
   through Mono's own WinForms queue); with none registered the calls return 0. */
#include <stdint.h>
#include <time.h>

typedef intptr_t (*u32shim_fn)(void *hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam);
static u32shim_fn post_fn, send_fn;

void u32shim_register(u32shim_fn post, u32shim_fn send) { post_fn = post; send_fn = send; }

int PostMessage(void *h, uint32_t m, intptr_t w, intptr_t l) { return post_fn ? (int)post_fn(h, m, w, l) : 0; }
int PostMessageA(void *h, uint32_t m, intptr_t w, intptr_t l) { return PostMessage(h, m, w, l); }
int PostMessageW(void *h, uint32_t m, intptr_t w, intptr_t l) { return PostMessage(h, m, w, l); }

intptr_t SendMessage(void *h, uint32_t m, intptr_t w, intptr_t l) { return send_fn ? send_fn(h, m, w, l) : 0; }
intptr_t SendMessageA(void *h, uint32_t m, intptr_t w, intptr_t l) { return SendMessage(h, m, w, l); }
intptr_t SendMessageW(void *h, uint32_t m, intptr_t w, intptr_t l) { return SendMessage(h, m, w, l); }

/* No timeout: the send is synchronous. Returns nonzero when delivered, the result in *res. */
intptr_t SendMessageTimeout(void *h, uint32_t m, intptr_t w, intptr_t l, uint32_t flags, uint32_t timeout, intptr_t *res)
{
    if (!send_fn) return 0;
    intptr_t r = send_fn(h, m, w, l);
    if (res) *res = r;
    return 1;
}
intptr_t SendMessageTimeoutA(void *h, uint32_t m, intptr_t w, intptr_t l, uint32_t f, uint32_t t, intptr_t *res) { return SendMessageTimeout(h, m, w, l, f, t, res); }
intptr_t SendMessageTimeoutW(void *h, uint32_t m, intptr_t w, intptr_t l, uint32_t f, uint32_t t, intptr_t *res) { return SendMessageTimeout(h, m, w, l, f, t, res); }

/* Milliseconds from a monotonic clock (wraps like the Windows one). */
uint32_t timeGetTime(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)((uint64_t)ts.tv_sec * 1000u + (uint64_t)ts.tv_nsec / 1000000u);
}
