/*
 * Stand-in for the touch board: plays one board on a pseudo-terminal in raw mode and prints the
 * pty's path. It answers the board protocol in 64-byte reports, behind a 0x00 report ID byte
 * unless -s (serial) is given, and streams the touches of a script file (format in README.md).
 *   board [-s] -i IDENTITY [SCRIPT]
 */
#define _XOPEN_SOURCE 600
#define _DEFAULT_SOURCE
#include <fcntl.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <unistd.h>

static int master, serial;
static const char *identity = "", *script;
static unsigned char settings[4];
static volatile int streaming, generation;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void send_report(const unsigned char *r)
{
    unsigned char out[65] = { 0 };
    memcpy(out + !serial, r, 64);
    pthread_mutex_lock(&lock);
    if (write(master, out, 64 + !serial) < 0) exit(0);
    pthread_mutex_unlock(&lock);
}

/* The identity in 0xfa chunks: a chunk that continues ends with '_', the next starts with '_'. */
static void send_identity(void)
{
    size_t pos = 0, len = strlen(identity);
    for (int first = 1;; first = 0) {
        unsigned char r[64] = { 0xff, 0xfa };
        int k = first ? 2 : 3, room = 64 - k;
        if (!first) r[2] = '_';
        if (len - pos <= (size_t)room) {
            memcpy(r + k, identity + pos, len - pos);
            send_report(r);
            return;
        }
        memcpy(r + k, identity + pos, room - 1);
        r[63] = '_';
        pos += room - 1;
        send_report(r);
    }
}

/* Plays the script: "wait MS" pauses, any other line is one report of up to six points
   "FLAG ID X Y W H", followed by a 10 ms pause. */
static void *stream(void *arg)
{
    int mine = (int)(intptr_t)arg;
    FILE *f = fopen(script, "r");
    char line[512];
    while (f && fgets(line, sizeof line, f) && streaming && generation == mine) {
        char *p = line, *end;
        unsigned char r[64] = { 0xff, 0xe8 };
        int n = 0;
        if (sscanf(line, " wait %d", &n) == 1) {
            usleep(n * 1000);
            continue;
        }
        while (n < 6) {
            long v[6];
            int i;
            for (i = 0; i < 6; i++, p = end) {
                v[i] = strtol(p, &end, 0);
                if (end == p) break;
            }
            if (i < 6) break;
            unsigned char *q = r + 2 + n++ * 10;
            q[0] = v[0]; q[1] = v[1];
            for (i = 0; i < 4; i++) { q[2 + 2 * i] = v[2 + i] & 0xff; q[3 + 2 * i] = v[2 + i] >> 8; }
        }
        if (!n) continue;
        r[62] = n;
        if (streaming && generation == mine) send_report(r);
        usleep(10000);
    }
    if (f) fclose(f);
    return NULL;
}

int main(int argc, char **argv)
{
    int opt;
    while ((opt = getopt(argc, argv, "si:")) != -1) {
        if (opt == 's') serial = 1;
        else if (opt == 'i') identity = optarg;
        else return 2;
    }
    script = optind < argc ? argv[optind] : NULL;
    master = posix_openpt(O_RDWR | O_NOCTTY);
    if (master < 0 || grantpt(master) || unlockpt(master)) return 1;
    int slave = open(ptsname(master), O_RDWR | O_NOCTTY);
    struct termios t;
    tcgetattr(slave, &t);
    cfmakeraw(&t);
    tcsetattr(slave, TCSANOW, &t);
    printf("%s\n", ptsname(master));
    fflush(stdout);

    int size = 64 + !serial, have = 0;
    unsigned char in[65];
    for (;;) {
        int n = read(master, in + have, size - have);
        if (n <= 0) { usleep(10000); continue; }
        if ((have += n) < size) continue;
        have = 0;
        const unsigned char *c = in + !serial;
        unsigned char r[64] = { 0xff, c[1] };
        if (c[1] == 0xfe) send_identity();
        else if (c[1] == 0xcb) { r[2] = 'b'; r[3] = 'r'; send_report(r); }
        else if (c[1] == 0xca && c[2] == 0x01) memcpy(settings, c + 3, 4);
        else if (c[1] == 0xca) { memcpy(r + 2, settings, 4); send_report(r); }
        else if (c[1] == 0xdf) streaming = 0;
        else if (c[1] == 0xe8 && script) {
            pthread_t thread;
            streaming = 1;
            pthread_create(&thread, NULL, stream, (void *)(intptr_t)++generation);
            pthread_detach(thread);
        }
    }
}
