/*
 * Stand-in for the native half of the SIP/RTP engine whose managed half is ElraRix
 * (ElraRix.WFSIP.Module1 imports these functions from "WFSIP"). It is not a SIP stack and uses no
 * network: it keeps lines, registrations, call states and audio buffers in memory, plays each
 * line's buffer in real time (8 kHz, 16-bit mono), routes a call to another of its own registered
 * lines through the local registrar (with the extension substitution hook) and calls each line's
 * Worker on a timer. Every callback runs on the engine's own thread.
 *
 * The Remoto_* functions let a test play the far end of a line, found by its port: ring it,
 * answer or hang up its call with a reason, send it DTMF, FSK and audio, and read (and clear) the
 * text log of what the line sent ("INVITE ...", "DTMF ...", "FSK ...", "AUDIO n", "BYE", ...).
 */
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <ifaddrs.h>
#include <netinet/in.h>
#include <arpa/inet.h>

#define EXPORT __attribute__((visibility("default")))
#define MAX_LINEAS 8192   /* ids are not reused: each start of a telephony service takes 16 */
#define TXT 256

enum { REPOSO = 0, RINGING = 1, ACTIVA = 2 };                       /* LineaVoIP.EstadoLinea */
enum { ACEPTAR = 0, RECHAZAR = 1, POSPONER = 2, OCUPADO = 3 };      /* LineaVoIP.RespuestaEntrante */
enum { FIN_LOCAL = 0, FIN_REMOTO = 3, FIN_RECHAZO = 4, FIN_OCUPADO = 17 }; /* LineaVoIP.CallEndReason */
enum { FSK_SYNC = 0, FSK_DATO = 2, FSK_DESYNC = 4 };                 /* LineaVoIP.DatoFSK */

/* Same order as ElraRix.WFSIP._Notificacion */
typedef struct {
    unsigned char (*SustituirExtension)(char *extension, char *host, char *nueva);
    void (*OnDTMF)(unsigned id, signed char tono, int duracion);
    void (*OnDescolgar)(unsigned id, char *callid);
    void (*OnColgar)(unsigned id, char *callid, int razon, unsigned char pendiente, unsigned q931);
    int (*OnLlamando)(unsigned id, char *callid, char *numero, char *uri);
    unsigned char (*OnSiguienteLinea)(unsigned id, char *destino);
    void (*OnRegistro)(unsigned id, unsigned char correcto);
    void (*OnFSK)(unsigned id, unsigned tipo, unsigned char valor);
    void (*Worker)(unsigned id);
    void (*OnCambioEstado)(unsigned id);
    void (*OnFinBuffer)(unsigned id);
    void (*OnBufferAudio)(unsigned id, int direccion, unsigned char *buffer, int tamano, char *formato);
} Notificacion;

enum { B_AUDIO, B_SILENCIO, B_DTMF, B_FSK, B_TONO };
typedef struct Bloque {
    int tipo, ms, repetir, marca;
    char tono;
    double frecuencia;
    float vol;
    unsigned char *datos;
    int n;
    struct Bloque *sig;
} Bloque;

typedef struct {
    unsigned id;
    int puerto;
    char ipbind[64], ip[64], user[64], suplantada[64], callid[TXT], registro[TXT];
    int registrada, estado, entrante, oob, fsk, tx, capturar, sonando, msbloque;
    unsigned par, puente;
    float vol, volfsk;
    Bloque *cola, *fincola;
    char *salida;
    size_t nsalida;
} Linea;

enum { E_REGISTRO, E_CAMBIO, E_DESCOLGAR, E_COLGAR, E_DTMF, E_FSK, E_FINBUFFER, E_AUDIO, E_INVITE, E_ENTRANTE };
typedef struct Ev {
    int tipo, a, n;
    unsigned id, q;
    char s1[TXT], s2[TXT], s3[TXT];
    unsigned char *datos;
    struct Ev *sig;
} Ev;

static pthread_mutex_t mutex = PTHREAD_MUTEX_INITIALIZER;
static Notificacion notif;
static Linea *lineas[MAX_LINEAS];
static unsigned nlineas = 0, ncallid = 0;
static Ev *eventos = NULL, *fineventos = NULL;
static int motor_iniciado = 0, proxy_iniciado = 0, error_init = 0;
static char interfaz[64] = "";

static long ahora_ms(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000L + t.tv_nsec / 1000000L;
}

static void copiar(char *dest, const char *orig, size_t max)
{
    snprintf(dest, max, "%s", orig ? orig : "");
}

static Linea *linea(unsigned id)
{
    return (id > 0 && id <= nlineas && lineas[id - 1]) ? lineas[id - 1] : NULL;
}

static Linea *linea_por_puerto(int puerto)
{
    for (unsigned i = 0; i < nlineas; i++)
        if (lineas[i] && lineas[i]->puerto == puerto) return lineas[i];
    return NULL;
}

static Linea *linea_registrada(const char *user, unsigned excluir)
{
    for (unsigned i = 0; i < nlineas; i++)
        if (lineas[i] && lineas[i]->registrada && lineas[i]->id != excluir && strcmp(lineas[i]->user, user) == 0)
            return lineas[i];
    return NULL;
}

/* Called with the mutex held */
static Ev *evento(int tipo, unsigned id)
{
    Ev *e = calloc(1, sizeof(Ev));
    e->tipo = tipo;
    e->id = id;
    if (fineventos) fineventos->sig = e; else eventos = e;
    fineventos = e;
    return e;
}

static void anotar(Linea *l, const char *fmt, ...)
    __attribute__((format(printf, 2, 3)));
static void anotar(Linea *l, const char *fmt, ...)
{
    char txt[1200];
    va_list ap;
    va_start(ap, fmt);
    int n = vsnprintf(txt, sizeof(txt) - 1, fmt, ap);
    va_end(ap);
    if (n < 0) return;
    if (n > (int)sizeof(txt) - 2) n = sizeof(txt) - 2;
    txt[n++] = '\n';
    l->salida = realloc(l->salida, l->nsalida + n + 1);
    memcpy(l->salida + l->nsalida, txt, n);
    l->nsalida += n;
    l->salida[l->nsalida] = 0;
}

static void hex(const unsigned char *d, int n, char *dest, size_t max)
{
    size_t k = 0;
    dest[0] = 0;
    for (int i = 0; i < n && k + 3 < max; i++, k += 2) sprintf(dest + k, "%02X", d[i]);
}

static void vaciar_cola(Linea *l)
{
    while (l->cola) {
        Bloque *b = l->cola;
        l->cola = b->sig;
        free(b->datos);
        free(b);
    }
    l->fincola = NULL;
    l->sonando = 0;
}

static Bloque *meter(Linea *l, int tipo, int ms)
{
    Bloque *b = calloc(1, sizeof(Bloque));
    b->tipo = tipo;
    b->ms = ms;
    if (l->fincola) l->fincola->sig = b; else l->cola = b;
    l->fincola = b;
    return b;
}

static Bloque *meter_datos(Linea *l, int tipo, int ms, const unsigned char *d, int n)
{
    Bloque *b = meter(l, tipo, ms);
    b->datos = malloc(n > 0 ? n : 1);
    if (n > 0) memcpy(b->datos, d, n);
    b->n = n > 0 ? n : 0;
    return b;
}

/* What reaches a line from its far end (or from the engine line it talks to). Mutex held. */
static void recibir(Linea *l, int tipo, char tono, int ms, const unsigned char *d, int n)
{
    Linea *p = linea(l->puente);
    char h[1024];
    if (tipo == B_DTMF) {
        Ev *e = evento(E_DTMF, l->id);
        e->s1[0] = tono;
        e->a = ms;
        if (p) anotar(p, "DTMF %c %d", tono, ms);
    } else if (tipo == B_FSK) {
        if (l->fsk) {
            evento(E_FSK, l->id)->a = FSK_SYNC;
            for (int i = 0; i < n; i++) {
                Ev *e = evento(E_FSK, l->id);
                e->a = FSK_DATO;
                e->q = d[i];
            }
            evento(E_FSK, l->id)->a = FSK_DESYNC;
        }
        hex(d, n, h, sizeof(h));
        if (p) anotar(p, "FSK %s", h);
    } else if (tipo == B_AUDIO) {
        if (l->capturar) {
            Ev *e = evento(E_AUDIO, l->id);
            e->a = 0;
            e->datos = malloc(n > 0 ? n : 1);
            memcpy(e->datos, d, n);
            e->n = n;
        }
        if (p) anotar(p, "AUDIO %d", n);
    }
}

/* Volume as a whole percentage, so the log does not depend on the locale's decimal mark */
static int porcentaje(float vol)
{
    return (int)(vol * 100.0f + 0.5f);
}

/* A block starts playing: the far end gets it. Mutex held. */
static void enviar(Linea *l, Bloque *b)
{
    Linea *p = linea(l->par);
    char h[1024];
    if (b->tipo == B_DTMF && l->oob) {
        anotar(l, "DTMF-OOB %c %d", b->tono, b->ms);
    } else if (!l->tx && b->tipo != B_FSK) {   /* TX audio off mutes the voice, not the engine's own FSK */
        return;
    } else if (b->tipo == B_DTMF) {
        anotar(l, "DTMF %c %d %d%%", b->tono, b->ms, porcentaje(b->vol));
    } else if (b->tipo == B_FSK) {
        hex(b->datos, b->n, h, sizeof(h));
        anotar(l, "FSK %s %d %d%%", h, b->marca, porcentaje(b->vol));
    } else if (b->tipo == B_SILENCIO) {
        anotar(l, "SILENCIO %d", b->ms);
    } else if (b->tipo == B_TONO) {
        anotar(l, "TONO %.0f %d %d%%", b->frecuencia, b->ms, porcentaje(b->vol));
    } else {
        anotar(l, "AUDIO %d", b->n);
        if (l->capturar) {
            Ev *e = evento(E_AUDIO, l->id);
            e->a = 1;
            e->datos = malloc(b->n > 0 ? b->n : 1);
            memcpy(e->datos, b->datos, b->n);
            e->n = b->n;
        }
    }
    if (p) recibir(p, b->tipo, b->tono, b->ms, b->datos, b->n);
}

/* Plays ms milliseconds of the line's buffer. Mutex held. */
static void avanzar(Linea *l, int ms)
{
    while (l->cola && ms > 0) {
        Bloque *b = l->cola;
        if (!l->sonando) {
            l->sonando = 1;
            l->msbloque = b->ms;
            enviar(l, b);
        }
        if (l->msbloque > ms) {
            l->msbloque -= ms;
            return;
        }
        ms -= l->msbloque;
        l->sonando = 0;
        l->cola = b->sig;
        if (!l->cola) l->fincola = NULL;
        if (b->repetir && b->ms > 0) {
            b->sig = NULL;
            if (l->fincola) l->fincola->sig = b; else l->cola = b;
            l->fincola = b;
        } else {
            free(b->datos);
            free(b);
        }
        if (!l->cola) evento(E_FINBUFFER, l->id);
    }
}

/* The call of l ends; its partner line, if any, hears it end too. Mutex held. */
static void terminar(Linea *l, int razon, unsigned q931)
{
    Linea *p = linea(l->par);
    l->estado = REPOSO;
    vaciar_cola(l);
    Ev *e = evento(E_COLGAR, l->id);
    copiar(e->s1, l->callid, TXT);
    e->a = razon;
    e->q = q931;
    evento(E_CAMBIO, l->id);
    l->par = 0;
    if (p) {
        p->par = 0;
        terminar(p, FIN_REMOTO, 0);
    }
}

static void partir_uri(const char *uri, char *user, char *host)
{
    const char *u = strncmp(uri, "sip:", 4) == 0 ? uri + 4 : uri;
    const char *arroba = strchr(u, '@');
    user[0] = host[0] = 0;
    if (!arroba) {
        snprintf(user, TXT, "%.*s", (int)strcspn(u, ";:>"), u);
        return;
    }
    snprintf(user, TXT, "%.*s", (int)(arroba - u), u);
    snprintf(host, TXT, "%.*s", (int)strcspn(arroba + 1, ";:>"), arroba + 1);
}

static void enrutar(unsigned origen, const char *uri, const char *numero, const char *callid, int prof);

/* Rings line id with a call from origen (0: the far end). Engine thread, mutex free. */
static void timbrar(unsigned id, unsigned origen, const char *numero, const char *uri, const char *callid, int prof)
{
    char destino[1024] = "", cid[TXT], num[TXT], u[TXT];
    copiar(cid, callid, TXT);
    copiar(num, numero, TXT);
    copiar(u, uri, TXT);
    pthread_mutex_lock(&mutex);
    Linea *t = linea(id);
    int libre = t && t->estado == REPOSO;
    if (libre) {
        t->estado = RINGING;
        t->entrante = 1;
        t->par = origen;
        copiar(t->callid, cid, sizeof(t->callid));
    }
    pthread_mutex_unlock(&mutex);
    if (!t) return;
    if (libre && notif.OnCambioEstado) notif.OnCambioEstado(id);
    int r = notif.OnLlamando ? notif.OnLlamando(id, cid, num, u) : RECHAZAR;
    if (!libre && r != RECHAZAR) r = OCUPADO; /* one call a line: the call it has stays */

    pthread_mutex_lock(&mutex);
    Linea *o = linea(origen);
    if ((t = linea(id)) == NULL) {
        pthread_mutex_unlock(&mutex);
        return;
    }
    if (r == POSPONER) {
        anotar(t, "180 Ringing");
        pthread_mutex_unlock(&mutex);
        return;
    }
    if (r == ACEPTAR) {
        t->estado = ACTIVA;
        anotar(t, "200 OK");
        evento(E_CAMBIO, id);
        copiar(evento(E_DESCOLGAR, id)->s1, cid, TXT);
        if (o) {
            o->estado = ACTIVA;
            o->par = id;
            evento(E_CAMBIO, origen);
            copiar(evento(E_DESCOLGAR, origen)->s1, cid, TXT);
        }
        pthread_mutex_unlock(&mutex);
        return;
    }
    if (libre) {
        t->estado = REPOSO;
        t->par = 0;
        evento(E_CAMBIO, id);
    }
    pthread_mutex_unlock(&mutex);

    if (r == OCUPADO && prof < 4 && notif.OnSiguienteLinea && notif.OnSiguienteLinea(id, destino)) {
        pthread_mutex_lock(&mutex);
        anotar(t, "302 %s", destino);
        if ((o = linea(origen)) != NULL) anotar(o, "INVITE %s De:%s", destino, num);
        pthread_mutex_unlock(&mutex);
        enrutar(origen, destino, num, cid, prof + 1);
        return;
    }
    pthread_mutex_lock(&mutex);
    anotar(t, r == OCUPADO ? "486 Busy Here" : "603 Decline");
    if ((o = linea(origen)) != NULL && o->estado != REPOSO) {
        o->par = 0;
        terminar(o, r == OCUPADO ? FIN_OCUPADO : FIN_RECHAZO, 0);
    }
    pthread_mutex_unlock(&mutex);
}

/* A call to uri: through the local registrar to one of the engine's registered lines, or, when no
   line has that user, left with the far end. Engine thread, mutex free. */
static void enrutar(unsigned origen, const char *uri, const char *numero, const char *callid, int prof)
{
    char user[TXT], host[TXT], nueva[1024] = "";
    partir_uri(uri, user, host);
    if (proxy_iniciado && notif.SustituirExtension && notif.SustituirExtension(user, host, nueva))
        copiar(user, nueva, TXT);
    pthread_mutex_lock(&mutex);
    Linea *t = linea_registrada(user, origen);
    unsigned id = t ? t->id : 0;
    pthread_mutex_unlock(&mutex);
    if (id) timbrar(id, origen, numero, uri, callid, prof);
}

static void despachar(Ev *e)
{
    pthread_mutex_lock(&mutex);
    int existe = linea(e->id) != NULL;
    pthread_mutex_unlock(&mutex);
    if (!existe) return; /* the line was ended */
    switch (e->tipo) {
    case E_REGISTRO: if (notif.OnRegistro) notif.OnRegistro(e->id, (unsigned char)e->a); break;
    case E_CAMBIO: if (notif.OnCambioEstado) notif.OnCambioEstado(e->id); break;
    case E_DESCOLGAR: if (notif.OnDescolgar) notif.OnDescolgar(e->id, e->s1); break;
    case E_COLGAR: if (notif.OnColgar) notif.OnColgar(e->id, e->s1, e->a, 0, e->q); break;
    case E_DTMF: if (notif.OnDTMF) notif.OnDTMF(e->id, e->s1[0], e->a); break;
    case E_FSK: if (notif.OnFSK) notif.OnFSK(e->id, (unsigned)e->a, (unsigned char)e->q); break;
    case E_FINBUFFER: if (notif.OnFinBuffer) notif.OnFinBuffer(e->id); break;
    case E_AUDIO: if (notif.OnBufferAudio) notif.OnBufferAudio(e->id, e->a, e->datos, e->n, "PCM 8000 16 mono"); break;
    case E_INVITE: enrutar(e->id, e->s1, e->s2, e->s3, 0); break;
    case E_ENTRANTE: timbrar(e->id, 0, e->s1, e->s2, e->s3, 0); break;
    }
}

static void procesar_eventos(void)
{
    for (;;) {
        pthread_mutex_lock(&mutex);
        Ev *e = eventos;
        if (e) {
            eventos = e->sig;
            if (!eventos) fineventos = NULL;
        }
        pthread_mutex_unlock(&mutex);
        if (!e) return;
        despachar(e);
        free(e->datos);
        free(e);
    }
}

static void *motor(void *arg)
{
    long ultimo = ahora_ms(), ultimo_worker = ultimo;
    unsigned ids[MAX_LINEAS];
    (void)arg;
    for (;;) {
        procesar_eventos();
        long t = ahora_ms();
        unsigned n = 0;
        pthread_mutex_lock(&mutex);
        for (unsigned i = 0; i < nlineas; i++)
            if (lineas[i]) {
                avanzar(lineas[i], (int)(t - ultimo));
                ids[n++] = lineas[i]->id;
            }
        pthread_mutex_unlock(&mutex);
        ultimo = t;
        procesar_eventos();
        /* With no line left the thread ends (and leaves the runtime); the next line starts it again */
        pthread_mutex_lock(&mutex);
        unsigned quedan = 0;
        for (unsigned i = 0; i < nlineas; i++)
            if (lineas[i]) quedan++;
        if (quedan == 0 && !eventos) {
            motor_iniciado = 0;
            pthread_mutex_unlock(&mutex);
            return NULL;
        }
        pthread_mutex_unlock(&mutex);
        if (t - ultimo_worker >= 100) {
            ultimo_worker = t;
            for (unsigned i = 0; i < n; i++)
                if (notif.Worker) notif.Worker(ids[i]);
        }
        usleep(20000);
    }
    return NULL;
}

static int arrancar_motor(void)
{
    pthread_t h;
    if (motor_iniciado) return 1;
    if (pthread_create(&h, NULL, motor, NULL) != 0) return 0;
    pthread_detach(h);
    motor_iniciado = 1;
    return 1;
}

static int interfaz_local(const char *ip)
{
    struct ifaddrs *lista, *i;
    char txt[INET_ADDRSTRLEN];
    int encontrada = 0;
    if (ip[0] == 0 || strcmp(ip, "*") == 0 || strcmp(ip, "0.0.0.0") == 0) return 1;
    if (getifaddrs(&lista) != 0) return 0;
    for (i = lista; i; i = i->ifa_next)
        if (i->ifa_addr && i->ifa_addr->sa_family == AF_INET &&
            inet_ntop(AF_INET, &((struct sockaddr_in *)i->ifa_addr)->sin_addr, txt, sizeof(txt)) &&
            strcmp(txt, ip) == 0)
            encontrada = 1;
    freeifaddrs(lista);
    return encontrada;
}

/* ---- Module1's imports ---- */

EXPORT void Inicializar(void)
{
    pthread_mutex_lock(&mutex);
    arrancar_motor();
    pthread_mutex_unlock(&mutex);
}

EXPORT void SetNotificacion(Notificacion *n)
{
    pthread_mutex_lock(&mutex);
    if (n) notif = *n;
    pthread_mutex_unlock(&mutex);
}

EXPORT void SetInterface(const char *ip)
{
    pthread_mutex_lock(&mutex);
    copiar(interfaz, ip, sizeof(interfaz));
    pthread_mutex_unlock(&mutex);
}

EXPORT unsigned char InitSIP(void)
{
    pthread_mutex_lock(&mutex);
    if (!interfaz_local(interfaz)) error_init = -5;
    else if (!arrancar_motor()) error_init = -1;
    else {
        error_init = 0;
        proxy_iniciado = 1;
    }
    pthread_mutex_unlock(&mutex);
    return error_init == 0;
}

EXPORT unsigned char IsInited(void) { return (unsigned char)proxy_iniciado; }
EXPORT int GetInitError(void) { return error_init; }

EXPORT void StopSIP(void)
{
    pthread_mutex_lock(&mutex);
    proxy_iniciado = 0;
    pthread_mutex_unlock(&mutex);
}

EXPORT int CuentaRegistros(void)
{
    int n = 0;
    pthread_mutex_lock(&mutex);
    for (unsigned i = 0; proxy_iniciado && i < nlineas; i++)
        if (lineas[i] && lineas[i]->registrada) n++;
    pthread_mutex_unlock(&mutex);
    return n;
}

EXPORT char *Registro(int n)
{
    char *r = NULL;
    pthread_mutex_lock(&mutex);
    for (unsigned i = 0; proxy_iniciado && i < nlineas && !r; i++)
        if (lineas[i] && lineas[i]->registrada && n-- == 0) r = lineas[i]->registro;
    pthread_mutex_unlock(&mutex);
    return r ? r : "";
}

EXPORT unsigned CrearLinea(int puerto, const char *ipbind)
{
    unsigned id = 0;
    pthread_mutex_lock(&mutex);
    if (nlineas < MAX_LINEAS) {
        Linea *l = calloc(1, sizeof(Linea));
        l->id = id = ++nlineas;
        l->puerto = puerto;
        copiar(l->ipbind, ipbind, sizeof(l->ipbind));
        l->tx = 1;
        l->vol = l->volfsk = 1.0f;
        lineas[id - 1] = l;
        arrancar_motor();
    }
    pthread_mutex_unlock(&mutex);
    return id;
}

EXPORT void Finalizar(unsigned id)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea(id);
    if (l) {
        Linea *p = linea(l->par), *q = linea(l->puente);
        if (p) {
            p->par = 0;
            terminar(p, FIN_REMOTO, 0);
        }
        if (q) q->puente = 0;
        vaciar_cola(l);
        free(l->salida);
        free(l);
        lineas[id - 1] = NULL;
    }
    pthread_mutex_unlock(&mutex);
}

EXPORT unsigned char Registrar(unsigned id, const char *ip, const char *user, const char *auth, const char *pwd)
{
    unsigned char ok = 0;
    (void)auth;
    (void)pwd;
    pthread_mutex_lock(&mutex);
    Linea *l = linea(id);
    if (l && ip && user && ip[0] && user[0]) {
        copiar(l->ip, ip, sizeof(l->ip));
        copiar(l->user, user, sizeof(l->user));
        snprintf(l->registro, sizeof(l->registro), "%s@%s:%d", user,
                 strcmp(l->ipbind, "*") == 0 || l->ipbind[0] == 0 ? "127.0.0.1" : l->ipbind, l->puerto);
        l->registrada = 1;
        anotar(l, "REGISTER %s@%s", user, ip);
        evento(E_REGISTRO, id)->a = 1;
        ok = 1;
    }
    pthread_mutex_unlock(&mutex);
    return ok;
}

EXPORT unsigned char EstaRegistrada(unsigned id)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea(id);
    unsigned char r = l && l->registrada;
    pthread_mutex_unlock(&mutex);
    return r;
}

EXPORT void DesRegistrar(unsigned id)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea(id);
    if (l && l->registrada) {
        l->registrada = 0;
        anotar(l, "REGISTER %s@%s expires=0", l->user, l->ip);
    }
    pthread_mutex_unlock(&mutex);
}

EXPORT unsigned char SuplantarExtension(unsigned id, const char *extension)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea(id);
    if (l) copiar(l->suplantada, extension, sizeof(l->suplantada));
    pthread_mutex_unlock(&mutex);
    return l != NULL;
}

EXPORT unsigned char Llamar(unsigned id, const char *uri, const char *texto)
{
    unsigned char ok = 0;
    pthread_mutex_lock(&mutex);
    Linea *l = linea(id);
    if (l && l->estado == REPOSO && uri && uri[0]) {
        const char *de = l->suplantada[0] ? l->suplantada : l->user;
        l->estado = RINGING;
        l->entrante = 0;
        l->par = 0;
        snprintf(l->callid, sizeof(l->callid), "%u-%u@wfsip", ++ncallid, id);
        anotar(l, "INVITE %s De:%s Texto:%s", uri, de, texto ? texto : "");
        evento(E_CAMBIO, id);
        Ev *e = evento(E_INVITE, id);
        copiar(e->s1, uri, TXT);
        copiar(e->s2, de, TXT);
        copiar(e->s3, l->callid, TXT);
        ok = 1;
    }
    pthread_mutex_unlock(&mutex);
    return ok;
}

EXPORT void DescolgarEntrante(unsigned id)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea(id);
    if (l && l->estado == RINGING && l->entrante) {
        Linea *o = linea(l->par);
        l->estado = ACTIVA;
        anotar(l, "200 OK");
        evento(E_CAMBIO, id);
        copiar(evento(E_DESCOLGAR, id)->s1, l->callid, TXT);
        if (o) {
            o->estado = ACTIVA;
            o->par = id;
            evento(E_CAMBIO, o->id);
            copiar(evento(E_DESCOLGAR, o->id)->s1, l->callid, TXT);
        }
    }
    pthread_mutex_unlock(&mutex);
}

EXPORT void Colgar(unsigned id)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea(id);
    if (l && l->estado != REPOSO) {
        anotar(l, "BYE");
        terminar(l, FIN_LOCAL, 0);
    }
    pthread_mutex_unlock(&mutex);
}

EXPORT int Estado(unsigned id)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea(id);
    int r = l ? l->estado : REPOSO;
    pthread_mutex_unlock(&mutex);
    return r;
}

EXPORT unsigned char Transfer(unsigned id, const char *numero)
{
    (void)id;
    (void)numero;
    return 0;
}

#define CAMPO(nombre, tipo, campo)                       \
    EXPORT void nombre(unsigned id, tipo valor)          \
    {                                                    \
        pthread_mutex_lock(&mutex);                      \
        Linea *l = linea(id);                            \
        if (l) l->campo = valor;                         \
        pthread_mutex_unlock(&mutex);                    \
    }
CAMPO(SetCapturarAudio, unsigned char, capturar)
CAMPO(EnviarDTMFOutOfBand, unsigned char, oob)
CAMPO(SetVolFSK, float, volfsk)
CAMPO(SetVol, float, vol)
CAMPO(SetTXAudio, unsigned char, tx)
CAMPO(DetectarFSK, unsigned char, fsk)

EXPORT void ConectarLineaPuente(unsigned a, unsigned b)
{
    pthread_mutex_lock(&mutex);
    Linea *la = linea(a), *lb = linea(b);
    if (la && lb && a != b) {
        la->puente = b;
        lb->puente = a;
    }
    pthread_mutex_unlock(&mutex);
}

EXPORT void DesconectarLineaPuente(unsigned a)
{
    pthread_mutex_lock(&mutex);
    Linea *la = linea(a);
    if (la) {
        Linea *lb = linea(la->puente);
        if (lb && lb->puente == a) lb->puente = 0;
        la->puente = 0;
    }
    pthread_mutex_unlock(&mutex);
}

EXPORT void DtmfPut(unsigned id, signed char tono, int duracion)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea(id);
    if (l) {
        Bloque *b = meter(l, B_DTMF, duracion);
        b->tono = (char)tono;
        b->vol = l->vol;
    }
    pthread_mutex_unlock(&mutex);
}

EXPORT void GeneraTono(unsigned id, double frecuencia, int duracion)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea(id);
    if (l) {
        Bloque *b = meter(l, B_TONO, duracion);
        b->frecuencia = frecuencia;
        b->vol = l->vol;
    }
    pthread_mutex_unlock(&mutex);
}

EXPORT void GeneraSilencio(unsigned id, int duracion)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea(id);
    if (l) meter(l, B_SILENCIO, duracion);
    pthread_mutex_unlock(&mutex);
}

/* 1200 baud, 10 bits a byte */
EXPORT void GeneraFSK(unsigned id, const unsigned char *datos, unsigned n, unsigned char marca)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea(id);
    if (l) {
        Bloque *b = meter_datos(l, B_FSK, (int)((n * 10 * 1000 + 1199) / 1200), datos, (int)n);
        b->marca = marca;
        b->vol = l->volfsk;
    }
    pthread_mutex_unlock(&mutex);
}

/* 8 kHz, 16-bit mono: 16 bytes a millisecond */
EXPORT void ReproducirBuffer(unsigned id, const unsigned char *datos, int n, unsigned char repetir)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea(id);
    if (l) {
        vaciar_cola(l);
        meter_datos(l, B_AUDIO, n / 16, datos, n)->repetir = repetir;
    }
    pthread_mutex_unlock(&mutex);
}

EXPORT void AnadirBloqueBuffer(unsigned id, const unsigned char *datos, int n)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea(id);
    if (l) meter_datos(l, B_AUDIO, n / 16, datos, n);
    pthread_mutex_unlock(&mutex);
}

EXPORT void StopBuffer(unsigned id)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea(id);
    if (l) vaciar_cola(l);
    pthread_mutex_unlock(&mutex);
}

EXPORT unsigned char ReproducirWav(unsigned id, const char *fichero, unsigned char repetir, unsigned char anadir)
{
    FILE *f = fopen(fichero, "rb");
    if (!f) return 0;
    fseek(f, 0, SEEK_END);
    long n = ftell(f) - 44;
    unsigned char *d = malloc(n > 0 ? n : 1);
    fseek(f, 44, SEEK_SET);
    n = n > 0 ? (long)fread(d, 1, n, f) : 0;
    fclose(f);
    if (!anadir) StopBuffer(id);
    pthread_mutex_lock(&mutex);
    Linea *l = linea(id);
    if (l) meter_datos(l, B_AUDIO, (int)n / 16, d, (int)n)->repetir = repetir;
    pthread_mutex_unlock(&mutex);
    free(d);
    return l != NULL;
}

EXPORT unsigned char BufferTerminado(unsigned id)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea(id);
    unsigned char r = !l || l->cola == NULL;
    pthread_mutex_unlock(&mutex);
    return r;
}

/* ---- The far end, for tests: lines are found by their port ---- */

EXPORT void Remoto_Llamar(int puerto, const char *numero, const char *uri)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea_por_puerto(puerto);
    if (l) {
        Ev *e = evento(E_ENTRANTE, l->id);
        copiar(e->s1, numero, TXT);
        copiar(e->s2, uri, TXT);
        snprintf(e->s3, TXT, "%u-remoto@wfsip", ++ncallid);
    }
    pthread_mutex_unlock(&mutex);
}

EXPORT void Remoto_Descolgar(int puerto)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea_por_puerto(puerto);
    if (l && l->estado == RINGING && !l->entrante && !l->par) {
        l->estado = ACTIVA;
        evento(E_CAMBIO, l->id);
        copiar(evento(E_DESCOLGAR, l->id)->s1, l->callid, TXT);
    }
    pthread_mutex_unlock(&mutex);
}

EXPORT void Remoto_Colgar(int puerto, int razon, unsigned q931)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea_por_puerto(puerto);
    if (l && l->estado != REPOSO) terminar(l, razon, q931);
    pthread_mutex_unlock(&mutex);
}

EXPORT void Remoto_DTMF(int puerto, char tono, int duracion)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea_por_puerto(puerto);
    if (l) recibir(l, B_DTMF, tono, duracion, NULL, 0);
    pthread_mutex_unlock(&mutex);
}

EXPORT void Remoto_FSK(int puerto, const unsigned char *datos, int n)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea_por_puerto(puerto);
    if (l) recibir(l, B_FSK, 0, 0, datos, n);
    pthread_mutex_unlock(&mutex);
}

EXPORT void Remoto_Audio(int puerto, const unsigned char *datos, int n)
{
    pthread_mutex_lock(&mutex);
    Linea *l = linea_por_puerto(puerto);
    if (l) recibir(l, B_AUDIO, 0, n / 16, datos, n);
    pthread_mutex_unlock(&mutex);
}

/* Copies what the line sent since the last read into dest (zero-terminated) and forgets it. */
EXPORT int Remoto_Leer(int puerto, char *dest, int max)
{
    int n = 0;
    pthread_mutex_lock(&mutex);
    Linea *l = linea_por_puerto(puerto);
    if (l && max > 0) {
        n = l->nsalida < (size_t)max - 1 ? (int)l->nsalida : max - 1;
        if (n) memcpy(dest, l->salida, n);
        l->nsalida = 0;
    }
    if (max > 0) dest[n] = 0;
    pthread_mutex_unlock(&mutex);
    return n;
}
