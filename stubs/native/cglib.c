/* Stand-in for the game's native plug-in cglib: HTTP calls to the game's server through libcurl,
   and opening a page in the browser. A reply body is copied into ret, empty on any failure. */
#include <curl/curl.h>
#include <spawn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>

extern char **environ;

#define SMALL 300
#define LARGE 20000

struct body { char *data; size_t len; };

static size_t collect(void *p, size_t size, size_t n, void *user)
{
    struct body *b = user;
    char *grown = realloc(b->data, b->len + size * n + 1);
    if (!grown)
        return 0;
    memcpy(grown + b->len, p, size * n);
    b->data = grown;
    b->len += size * n;
    return size * n;
}

/* GET (form == NULL) or POST form; returns 1 when the server answered 2xx. */
static int fetch(const char *url, const char *form, char *ret, size_t cap)
{
    struct body b = { NULL, 0 };
    int ok = 0;
    CURL *c = curl_easy_init();
    if (!c)
        return 0;
    curl_easy_setopt(c, CURLOPT_URL, url);
    curl_easy_setopt(c, CURLOPT_WRITEFUNCTION, collect);
    curl_easy_setopt(c, CURLOPT_WRITEDATA, &b);
    curl_easy_setopt(c, CURLOPT_FAILONERROR, 1L);
    curl_easy_setopt(c, CURLOPT_NOSIGNAL, 1L);
    curl_easy_setopt(c, CURLOPT_TIMEOUT, 10L);
    if (form)
        curl_easy_setopt(c, CURLOPT_POSTFIELDS, form);
    if (curl_easy_perform(c) == CURLE_OK) {
        ok = 1;
        if (ret) {
            size_t n = b.len < cap - 1 ? b.len : cap - 1;
            if (n)
                memcpy(ret, b.data, n);
            ret[n] = '\0';
        }
    }
    free(b.data);
    curl_easy_cleanup(c);
    return ok;
}

/* Appends "&name=value" (value escaped) to form. */
static void field(char *form, size_t cap, const char *name, const char *value)
{
    char *e = curl_easy_escape(NULL, value ? value : "", 0);
    size_t used = strlen(form);
    snprintf(form + used, cap - used, "%s%s=%s", used ? "&" : "", name, e ? e : "");
    curl_free(e);
}

void CG_get(const char *url, char *ret)
{
    ret[0] = '\0';
    fetch(url, NULL, ret, SMALL);
}

void CG_post(const char *url, const char *form, char *ret)
{
    ret[0] = '\0';
    fetch(url, form, ret, SMALL);
}

void CG_ld(const char *announce, const char *url, char *ret)
{
    ret[0] = '\0';
    if (fetch(announce, NULL, NULL, 0))
        fetch(url, NULL, ret, LARGE);
}

void CG_cp(const char *announce, const char *url, int gameID, const char *sn, char *ret)
{
    char form[4096] = "", id[16];
    ret[0] = '\0';
    snprintf(id, sizeof id, "%d", gameID);
    field(form, sizeof form, "game", id);
    field(form, sizeof form, "sn", sn);
    if (fetch(announce, NULL, NULL, 0))
        fetch(url, form, ret, LARGE);
}

void CG_phs(const char *announce, const char *url, int gameID, const char *v, const char *sn, const char *nick,
            const char *p, int score, const char *achievements, char *ret)
{
    char form[8192] = "", num[16];
    ret[0] = '\0';
    snprintf(num, sizeof num, "%d", gameID);
    field(form, sizeof form, "game", num);
    field(form, sizeof form, "sn", sn);
    field(form, sizeof form, "v", v);
    field(form, sizeof form, "nick", nick);
    field(form, sizeof form, "p", p);
    snprintf(num, sizeof num, "%d", score);
    field(form, sizeof form, "score", num);
    field(form, sizeof form, "achievements", achievements);
    if (fetch(announce, NULL, NULL, 0))
        fetch(url, form, ret, LARGE);
}

/* Runs $BROWSER with the URL, or prints it when BROWSER is unset. */
void CG_browser(const char *url)
{
    const char *browser = getenv("BROWSER");
    if (!browser || !*browser) {
        printf("browser: %s\n", url);
        fflush(stdout);
        return;
    }
    pid_t pid;
    char *argv[] = { (char *)browser, (char *)url, NULL };
    if (posix_spawnp(&pid, browser, NULL, NULL, argv, environ) == 0)
        waitpid(pid, NULL, 0);
}
