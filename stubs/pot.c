/*
 * Stand-in for the host's Pot.dll (libPot.so). It logs every call with its text to the file
 * SELVOFEN_POT_LOG (else standard error), keeps the five callbacks and fires one for each line
 * (show, hide, switch, restore, buttons) read from the file or FIFO SELVOFEN_POT_COMMANDS, and
 * returns the configuration and button layout read from SELVOFEN_POT_CONFIG and
 * SELVOFEN_POT_BUTTONS (whitespace-separated ints, format in README.md).
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef void (*Callback)(void);
static Callback show, hide, switch_canvas, restore, buttons_changed;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void log_call(const char *name, const char *text)
{
    const char *path = getenv("SELVOFEN_POT_LOG");
    pthread_mutex_lock(&lock);
    FILE *f = path ? fopen(path, "a") : stderr;
    if (f) {
        fprintf(f, "%s %s\n", name, text ? text : "");
        fflush(f);
        if (f != stderr) fclose(f);
    }
    pthread_mutex_unlock(&lock);
}

void SetParameter(const char *text) { log_call("SetParameter", text); }
void NotifyButtonEvent(const char *text) { log_call("NotifyButtonEvent", text); }
void NotifyFrameEvent(const char *text) { log_call("NotifyFrameEvent", text); }

/* Reads commands until the file ends; a FIFO is opened again for its next writer. */
static void *commands(void *arg)
{
    const char *path = getenv("SELVOFEN_POT_COMMANDS");
    struct stat st;
    char line[128];
    FILE *f;
    while (path && (f = fopen(path, "r"))) {
        while (fgets(line, sizeof line, f)) {
            line[strcspn(line, "\r\n")] = 0;
            Callback c = !strcmp(line, "show") ? show : !strcmp(line, "hide") ? hide
                : !strcmp(line, "switch") ? switch_canvas : !strcmp(line, "restore") ? restore
                : !strcmp(line, "buttons") ? buttons_changed : NULL;
            log_call(c ? "command" : "unknown command", line);
            if (c) c();
        }
        fclose(f);
        if (stat(path, &st) || !S_ISFIFO(st.st_mode)) break;
    }
    return NULL;
}

/* The command reader starts once all five callbacks are kept. */
static void keep(Callback *slot, Callback c)
{
    static int started;
    pthread_t thread;
    *slot = c;
    if (show && hide && switch_canvas && restore && buttons_changed && !started++)
        pthread_create(&thread, NULL, commands, NULL);
}

void InitialCallbackProc_ShowCanvas(Callback c) { keep(&show, c); }
void InitialCallbackProc_HideCanvas(Callback c) { keep(&hide, c); }
void InitialCallbackProc_SwitchCanvas(Callback c) { keep(&switch_canvas, c); }
void InitialCallbackProc_Restore(Callback c) { keep(&restore, c); }
void InitialCallbackProc_NotifyButtonLocationChange(Callback c) { keep(&buttons_changed, c); }

/* Reads count ints from the file an environment variable names; 0 when there is no such file. */
static int read_ints(const char *variable, int *values, int count)
{
    const char *path = getenv(variable);
    FILE *f = path ? fopen(path, "r") : NULL;
    memset(values, 0, count * sizeof(int));
    if (!f) return 0;
    for (int i = 0; i < count && fscanf(f, "%d", &values[i]) == 1; i++);
    fclose(f);
    return 1;
}

/* The nine ints of PotConfiguration: language, frame_angle, button_type, eraser_threshold,
   save_all, upload_server, mode, writing_mode, pen_size. */
void *GetConfiguration(void)
{
    static int configuration[9];
    return read_ints("SELVOFEN_POT_CONFIG", configuration, 9) ? configuration : NULL;
}
void *ShowConfigurationForm(void) { return GetConfiguration(); }

/* The twenty ints of ButtonLocation: p1x p1y ... p9x p9y width height. */
void *GetButtonLocation(void)
{
    static int location[20];
    read_ints("SELVOFEN_POT_BUTTONS", location, 20);
    return location;
}
