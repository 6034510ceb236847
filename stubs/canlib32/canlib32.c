/*
 * Stand-in for the Kvaser CANlib driver library (canlib32), which cannot be had here.
 *
 * It exports the canlib32 entry points that 005_Can/src/Canlib*.cs calls, with the same
 * signatures as 005_Can/src/CanLibDLL.cs declares them. Its channels are virtual and all sit on
 * one bus: a frame written on one handle that is on the bus is read on every other handle that
 * is on the bus at the same bit rate (not on the writer's own handle). A handle that is off the
 * bus keeps what it writes and sends it when it goes on the bus.
 *
 * Built as libcanlib32.so by build.sh beside this file (.ci/run runs it). Set
 * CANLIB32_STANDIN_CHANNELS to change the number of channels (default 2); canEnumHardwareEx
 * reads it again, as the driver looks for interfaces again.
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))

/* canStatus values (Canlib.canStatus). */
enum {
    canOK = 0, canERR_PARAM = -1, canERR_NOMSG = -2, canERR_NOTFOUND = -3, canERR_NOMEM = -4,
    canERR_NOCHANNELS = -5, canERR_TIMEOUT = -7, canERR_NOTINITIALIZED = -8,
    canERR_NOHANDLES = -9, canERR_INVHANDLE = -10, canERR_TXBUFOFL = -13,
    canERR_NOT_IMPLEMENTED = -32, canERR_BUFFER_TOO_SMALL = -43
};

/* Flags and item codes (Canlib constants). */
#define canOPEN_ACCEPT_VIRTUAL 32
#define canOPEN_CAN_FD 1024
#define canMSG_RTR 1
#define canMSG_STD 2
#define canMSG_EXT 4
#define canMSG_ERROR_FRAME 32
#define canMSG_MASK 255
#define canFDMSG_MASK 0xFF0000
#define canFDMSG_FDF 0x10000
#define canSTAT_BUS_OFF 2
#define canSTAT_ERROR_ACTIVE 8
#define canSTAT_TX_PENDING 16
#define canSTAT_RX_PENDING 32
#define canSTAT_SW_OVERRUN 1024
#define canCHANNEL_CAP_EXTENDED_CAN 1
#define canCHANNEL_CAP_BUS_STATISTICS 2
#define canCHANNEL_CAP_VIRTUAL 65536
#define canCHANNEL_IS_OPEN 2
#define canHWTYPE_VIRTUAL 1
#define kvBUSTYPE_VIRTUAL 7

#define MAX_HANDLES 256
#define QUEUE_SIZE 1024
#define INFINITE_TIMEOUT 0xFFFFFFFFu

typedef struct {
    int id;
    unsigned int flags;
    unsigned int dlc;
    unsigned int time;
    unsigned char data[64];
} message;

typedef struct {
    message items[QUEUE_SIZE];
    int head;
    int count;
} queue;

typedef struct {
    int stdData, stdRemote, extData, extRemote, errFrame, busLoad, overruns;
} bus_statistics;

typedef struct {
    int open;
    int channel;
    int flags;
    int bus_on;
    int bitrate;
    unsigned int driver_type;
    int overrun;
    struct timespec opened;
    queue *rx;
    queue *tx;
    bus_statistics statistics;
} handle_state;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t changed;
static pthread_once_t once = PTHREAD_ONCE_INIT;
static int initialized;
static int channel_count = 2;
static int next_handle;
static handle_state handles[MAX_HANDLES];

/* The number of channels from CANLIB32_STANDIN_CHANNELS, when it is set. */
static void read_channel_count(void)
{
    const char *channels = getenv("CANLIB32_STANDIN_CHANNELS");
    if (channels && atoi(channels) > 0)
        channel_count = atoi(channels);
}

static void setup(void)
{
    pthread_condattr_t attr;
    pthread_condattr_init(&attr);
    pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
    pthread_cond_init(&changed, &attr);
    read_channel_count();
}

static unsigned int elapsed_ms(const struct timespec *since)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (unsigned int)((now.tv_sec - since->tv_sec) * 1000 + (now.tv_nsec - since->tv_nsec) / 1000000);
}

/* The handle's state if it is open; the caller holds the lock. */
static handle_state *get(int hnd)
{
    if (hnd < 0 || hnd >= MAX_HANDLES || !handles[hnd].open)
        return NULL;
    return &handles[hnd];
}

/* Frees the handle's queues and closes it; the caller holds the lock. */
static void release(handle_state *h)
{
    free(h->rx);
    free(h->tx);
    memset(h, 0, sizeof *h);
}

static int push(queue *q, const message *m)
{
    if (q->count == QUEUE_SIZE)
        return 0;
    q->items[(q->head + q->count) % QUEUE_SIZE] = *m;
    q->count++;
    return 1;
}

static void pop(queue *q, message *m)
{
    *m = q->items[q->head];
    q->head = (q->head + 1) % QUEUE_SIZE;
    q->count--;
}

static void count(bus_statistics *s, const message *m)
{
    if (m->flags & canMSG_ERROR_FRAME)
        s->errFrame++;
    else if (m->flags & canMSG_EXT)
        (m->flags & canMSG_RTR) ? s->extRemote++ : s->extData++;
    else
        (m->flags & canMSG_RTR) ? s->stdRemote++ : s->stdData++;
}

/* Puts a frame on the bus: every other handle on the bus at the same bit rate receives it. */
static void transmit(int from, const message *m)
{
    for (int i = 0; i < MAX_HANDLES; i++) {
        handle_state *h = &handles[i];
        if (!h->open || !h->bus_on || h->bitrate != handles[from].bitrate)
            continue;
        count(&h->statistics, m);
        if (i == from)
            continue;
        message copy = *m;
        copy.time = elapsed_ms(&h->opened);
        if (!push(h->rx, &copy)) {
            h->overrun = 1;
            h->statistics.overruns++;
        }
    }
    pthread_cond_broadcast(&changed);
}

/* Waits, with the lock held, up to timeout ms (0: no wait) until the handle's transmit queue is
 * empty (tx_empty) or its receive queue is not; canOK, canERR_INVHANDLE or canERR_TIMEOUT. */
static int wait_for(int hnd, unsigned int timeout, int tx_empty)
{
    struct timespec deadline;
    clock_gettime(CLOCK_MONOTONIC, &deadline);
    deadline.tv_sec += timeout / 1000;
    deadline.tv_nsec += (long)(timeout % 1000) * 1000000;
    if (deadline.tv_nsec >= 1000000000) {
        deadline.tv_sec++;
        deadline.tv_nsec -= 1000000000;
    }
    for (;;) {
        handle_state *h = get(hnd);
        if (!h)
            return canERR_INVHANDLE;
        if (tx_empty ? h->tx->count == 0 : h->rx->count > 0)
            return canOK;
        if (timeout == 0)
            return canERR_TIMEOUT;
        if (timeout == INFINITE_TIMEOUT ? pthread_cond_wait(&changed, &lock) != 0
                                        : pthread_cond_timedwait(&changed, &lock, &deadline) == ETIMEDOUT)
            return canERR_TIMEOUT;
    }
}

EXPORT void canInitializeLibrary(void)
{
    pthread_once(&once, setup);
    pthread_mutex_lock(&lock);
    initialized = 1;
    pthread_mutex_unlock(&lock);
}

EXPORT int canUnloadLibrary(void)
{
    pthread_once(&once, setup);
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HANDLES; i++) {
        if (handles[i].open)
            release(&handles[i]);
    }
    initialized = 0;
    pthread_cond_broadcast(&changed);
    pthread_mutex_unlock(&lock);
    return canOK;
}

EXPORT int canGetNumberOfChannels(int *channelCount)
{
    pthread_mutex_lock(&lock);
    int status = initialized ? canOK : canERR_NOTINITIALIZED;
    *channelCount = initialized ? channel_count : 0;
    pthread_mutex_unlock(&lock);
    return status;
}

/* Looks for interfaces again, as the driver does: the number of channels is read from
 * CANLIB32_STANDIN_CHANNELS again, so channels can be plugged in and out while the library is
 * loaded. */
EXPORT int canEnumHardwareEx(int *channelCount)
{
    pthread_mutex_lock(&lock);
    read_channel_count();
    pthread_mutex_unlock(&lock);
    return canGetNumberOfChannels(channelCount);
}

EXPORT unsigned int canGetVersionEx(unsigned int itemCode)
{
    /* Library version 1.0; beta (3) is 0. */
    return itemCode <= 2 ? (1u << 8) : 0u;
}

EXPORT int canOpenChannel(int channel, int flags)
{
    pthread_mutex_lock(&lock);
    int result;
    if (!initialized)
        result = canERR_NOTINITIALIZED;
    else if (channel < 0 || channel >= channel_count || !(flags & canOPEN_ACCEPT_VIRTUAL))
        result = canERR_NOTFOUND; /* virtual channels are found only when accepted */
    else {
        result = canERR_NOHANDLES;
        for (int n = 0; n < MAX_HANDLES; n++) {
            int i = (next_handle + n) % MAX_HANDLES;
            if (handles[i].open)
                continue;
            handle_state *h = &handles[i];
            memset(h, 0, sizeof *h);
            h->rx = calloc(1, sizeof(queue));
            h->tx = calloc(1, sizeof(queue));
            if (!h->rx || !h->tx) {
                release(h);
                result = canERR_NOMEM;
                break;
            }
            h->open = 1;
            h->channel = channel;
            h->flags = flags;
            h->bitrate = -2; /* 500 kbit/s until set */
            h->driver_type = 4;
            clock_gettime(CLOCK_MONOTONIC, &h->opened);
            next_handle = i + 1;
            result = i;
            break;
        }
    }
    pthread_mutex_unlock(&lock);
    return result;
}

EXPORT int canClose(int hnd)
{
    pthread_mutex_lock(&lock);
    handle_state *h = get(hnd);
    int status = canERR_INVHANDLE;
    if (h) {
        release(h);
        pthread_cond_broadcast(&changed);
        status = canOK;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

EXPORT int canSetBusParams(int hnd, int freq, unsigned int tseg1, unsigned int tseg2,
                           unsigned int sjw, unsigned int noSamp, unsigned int syncmode)
{
    (void)syncmode;
    pthread_mutex_lock(&lock);
    handle_state *h = get(hnd);
    int status = canERR_INVHANDLE;
    if (h) {
        /* A predefined rate (canBITRATE_1M..canBITRATE_10K), or a frequency with its timing. */
        int valid = (freq <= -1 && freq >= -9) || (freq > 0 && tseg1 > 0 && tseg2 > 0 && sjw > 0 && noSamp > 0);
        if (valid) {
            h->bitrate = freq;
            status = canOK;
        } else
            status = canERR_PARAM;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

EXPORT int canSetBusOutputControl(int hnd, unsigned int drivertype)
{
    pthread_mutex_lock(&lock);
    handle_state *h = get(hnd);
    int status = canERR_INVHANDLE;
    if (h) {
        /* canDRIVER_OFF, canDRIVER_SILENT or canDRIVER_NORMAL */
        status = (drivertype == 0 || drivertype == 1 || drivertype == 4) ? canOK : canERR_PARAM;
        if (status == canOK)
            h->driver_type = drivertype;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

EXPORT int canBusOn(int hnd)
{
    pthread_mutex_lock(&lock);
    handle_state *h = get(hnd);
    int status = canERR_INVHANDLE;
    if (h) {
        h->bus_on = 1;
        /* What was written while off the bus goes out now. */
        message m;
        while (h->tx->count > 0) {
            pop(h->tx, &m);
            transmit(hnd, &m);
        }
        pthread_cond_broadcast(&changed);
        status = canOK;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

EXPORT int canBusOff(int hnd)
{
    pthread_mutex_lock(&lock);
    handle_state *h = get(hnd);
    int status = canERR_INVHANDLE;
    if (h) {
        h->bus_on = 0;
        status = canOK;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

EXPORT int canWrite(int hnd, int id, void *msg, unsigned int dlc, unsigned int flag)
{
    pthread_mutex_lock(&lock);
    handle_state *h = get(hnd);
    int status = canOK;
    int extended = (flag & canMSG_EXT) != 0;
    int fd = (flag & canFDMSG_FDF) && (h && (h->flags & canOPEN_CAN_FD));
    if (!h)
        status = canERR_INVHANDLE;
    else if (dlc > (fd ? 64u : 8u) || (dlc > 0 && !msg && !(flag & canMSG_RTR))
             || (unsigned int)id > (extended ? 0x1FFFFFFFu : 0x7FFu))
        status = canERR_PARAM;
    else {
        message m;
        memset(&m, 0, sizeof m);
        m.id = id;
        m.flags = (flag & (canMSG_MASK | canFDMSG_MASK)) | (extended ? canMSG_EXT : canMSG_STD);
        m.dlc = dlc;
        if (msg && !(flag & canMSG_RTR))
            memcpy(m.data, msg, dlc);
        if (h->driver_type != 4)
            status = canERR_PARAM; /* a silent or switched-off driver does not send */
        else if (h->bus_on)
            transmit(hnd, &m);
        else if (!push(h->tx, &m))
            status = canERR_TXBUFOFL;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

EXPORT int canWriteSync(int hnd, unsigned int timeout)
{
    pthread_mutex_lock(&lock);
    int status = wait_for(hnd, timeout, 1);
    pthread_mutex_unlock(&lock);
    return status;
}

/* Takes the next received frame, waiting up to timeout ms (0: no wait). */
static int read_frame(int hnd, int *id, void *msg, unsigned int *dlc, unsigned int *flag,
                      unsigned int *time, unsigned int timeout)
{
    pthread_mutex_lock(&lock);
    int status = wait_for(hnd, timeout, 0);
    if (status == canOK) {
        message m;
        pop(get(hnd)->rx, &m);
        *id = m.id;
        *dlc = m.dlc;
        *flag = m.flags;
        *time = m.time;
        if (msg)
            memcpy(msg, m.data, m.dlc);
    } else if (status == canERR_TIMEOUT)
        status = canERR_NOMSG;
    pthread_mutex_unlock(&lock);
    return status;
}

EXPORT int canRead(int hnd, int *id, void *msg, unsigned int *dlc, unsigned int *flag, unsigned int *time)
{
    return read_frame(hnd, id, msg, dlc, flag, time, 0);
}

EXPORT int canReadWait(int hnd, int *id, void *msg, unsigned int *dlc, unsigned int *flag,
                       unsigned int *time, unsigned int timeout)
{
    return read_frame(hnd, id, msg, dlc, flag, time, timeout);
}

EXPORT int canReadSync(int hnd, unsigned int timeout)
{
    pthread_mutex_lock(&lock);
    int status = wait_for(hnd, timeout, 0);
    pthread_mutex_unlock(&lock);
    return status;
}

EXPORT int canReadStatus(int hnd, unsigned int *flags)
{
    pthread_mutex_lock(&lock);
    handle_state *h = get(hnd);
    int status = canERR_INVHANDLE;
    if (h) {
        *flags = (h->bus_on ? canSTAT_ERROR_ACTIVE : canSTAT_BUS_OFF)
               | (h->rx->count > 0 ? canSTAT_RX_PENDING : 0)
               | (h->tx->count > 0 ? canSTAT_TX_PENDING : 0)
               | (h->overrun ? canSTAT_SW_OVERRUN : 0);
        status = canOK;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

EXPORT int canRequestChipStatus(int hnd)
{
    pthread_mutex_lock(&lock);
    int status = get(hnd) ? canOK : canERR_INVHANDLE;
    pthread_mutex_unlock(&lock);
    return status;
}

EXPORT int canRequestBusStatistics(int hnd)
{
    return canRequestChipStatus(hnd);
}

EXPORT int canGetBusStatistics(int hnd, void *stat, size_t bufsiz)
{
    pthread_mutex_lock(&lock);
    handle_state *h = get(hnd);
    int status = canERR_INVHANDLE;
    if (h) {
        status = bufsiz < sizeof(bus_statistics) ? canERR_PARAM : canOK;
        if (status == canOK)
            memcpy(stat, &h->statistics, sizeof(bus_statistics));
    }
    pthread_mutex_unlock(&lock);
    return status;
}

EXPORT int kvReadTimer64(int hnd, int64_t *time)
{
    pthread_mutex_lock(&lock);
    handle_state *h = get(hnd);
    int status = canERR_INVHANDLE;
    if (h) {
        *time = elapsed_ms(&h->opened);
        status = canOK;
    }
    pthread_mutex_unlock(&lock);
    return status;
}

static int put(void *buffer, size_t bufsize, const void *value, size_t size)
{
    if (bufsize < size)
        return canERR_BUFFER_TOO_SMALL;
    memcpy(buffer, value, size);
    return canOK;
}

static int put_text(void *buffer, size_t bufsize, const char *text, int unicode)
{
    size_t length = strlen(text) + 1;
    if (!unicode)
        return put(buffer, bufsize, text, length);
    if (bufsize < length * 2)
        return canERR_BUFFER_TOO_SMALL;
    for (size_t i = 0; i < length; i++) {
        ((unsigned char *)buffer)[2 * i] = (unsigned char)text[i];
        ((unsigned char *)buffer)[2 * i + 1] = 0;
    }
    return canOK;
}

EXPORT int canGetChannelData(int channel, int item, void *buffer, size_t bufsize)
{
    pthread_mutex_lock(&lock);
    int ready = initialized, count = channel_count, open = 0;
    for (int i = 0; i < MAX_HANDLES; i++)
        open |= handles[i].open && handles[i].channel == channel;
    pthread_mutex_unlock(&lock);
    if (!ready)
        return canERR_NOTINITIALIZED;
    if (channel < 0 || channel >= count)
        return canERR_NOTFOUND;

    char text[64];
    uint32_t word;
    uint64_t number;
    uint16_t version[4] = {0, 0, 0, 1}; /* build, release, minor, major: 1.0.0.0 */
    switch (item) {
    case 1: /* CHANNEL_CAP */
        word = canCHANNEL_CAP_EXTENDED_CAN | canCHANNEL_CAP_BUS_STATISTICS | canCHANNEL_CAP_VIRTUAL;
        return put(buffer, bufsize, &word, sizeof word);
    case 2: case 5: case 17: case 40: /* TRANS_CAP, CARD_NUMBER, TRANS_TYPE, IS_REMOTE */
        word = 0;
        return put(buffer, bufsize, &word, sizeof word);
    case 3: /* CHANNEL_FLAGS */
        word = open ? canCHANNEL_IS_OPEN : 0;
        return put(buffer, bufsize, &word, sizeof word);
    case 4: /* CARD_TYPE */
        word = canHWTYPE_VIRTUAL;
        return put(buffer, bufsize, &word, sizeof word);
    case 6: /* CHAN_NO_ON_CARD */
        word = (uint32_t)channel;
        return put(buffer, bufsize, &word, sizeof word);
    case 7: case 8: /* CARD_SERIAL_NO, TRANS_SERIAL_NO: one virtual card holds every channel */
        number = 10000;
        return put(buffer, bufsize, &number, sizeof number);
    case 11: case 12: /* CARD_UPC_NO, TRANS_UPC_NO */
        number = 0;
        return put(buffer, bufsize, &number, sizeof number);
    case 9: case 10: case 14: case 15: case 21: case 22: /* revisions and versions */
        return put(buffer, bufsize, version, sizeof version);
    case 13: /* CHANNEL_NAME */
        snprintf(text, sizeof text, "Stand-in virtual CAN (channel %d)", channel);
        return put_text(buffer, bufsize, text, 0);
    case 23: case 24: /* MFGNAME_UNICODE, MFGNAME_ASCII */
        return put_text(buffer, bufsize, "Stand-in", item == 23);
    case 25: case 26: case 31: /* DEVDESCR_UNICODE, DEVDESCR_ASCII, DEVNAME_ASCII */
        return put_text(buffer, bufsize, "Stand-in virtual CAN", item == 25);
    case 27: /* DRIVER_NAME */
        return put_text(buffer, bufsize, "canlib32 stand-in", 0);
    case 30: /* BUS_TYPE */
        word = kvBUSTYPE_VIRTUAL;
        return put(buffer, bufsize, &word, sizeof word);
    case 37: /* MAX_BITRATE */
        word = 1000000;
        return put(buffer, bufsize, &word, sizeof word);
    default:
        return canERR_NOT_IMPLEMENTED;
    }
}

static const char *const error_texts[] = {
    "No error", "Error in parameter", "No messages available", "Specified device not found",
    "Out of memory", "No channels available", "Interrupted by signal", "Timeout occurred",
    "Library not initialized", "No more handles", "Handle is invalid", "Error in the ini-file",
    "Driver type not supported", "Transmit buffer overflow", "Reserved", "A hardware error was detected",
    "Can not find requested DLL", "DLL seems to be wrong version", "Error initializing DLL",
    "Operation not supported", "Reserved", "Reserved", "Reserved", "Can't find or load kernel driver",
    "Kernel driver failed", "Can't find req'd config s/w", "The card was removed or not inserted",
    "Reserved", "Error in the registry", "The license is not valid", "Internal error in the driver",
    "Access denied", "Not implemented", "Device file error", "Host file error", "Disk error",
    "CRC error", "Configuration error", "Memo failure", "Script error", "Script version mismatch",
    "Script container version mismatch", "Script container format error", "Buffer too small",
    "I/O pin type mismatch", "I/O pin configuration not confirmed", "I/O configuration changed",
    "I/O pending", "No valid I/O configuration", "Reserved"
};

EXPORT int canGetErrorText(int err, char *buf, unsigned int bufsiz)
{
    if (err > 0 || -err >= (int)(sizeof error_texts / sizeof error_texts[0]) || !buf || bufsiz == 0)
        return canERR_PARAM;
    strncpy(buf, error_texts[-err], bufsiz - 1);
    buf[bufsiz - 1] = 0;
    return canOK;
}
