/*
 * Stand-in for the native gcloud client library, which can't be had here. It holds only what
 * ApolloOBJManager imports (the callback setters, the UI update pump, gcloud_init and gcloud_quit)
 * and, for the library's own events, one gcloud_stub_send_* function per callback form, which the
 * example and the tests call to raise that callback.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*send_message_fn)(uint64_t, const char *, const char *);
typedef void (*send_struct_fn)(uint64_t, const char *, void *);
typedef void (*send_result_fn)(uint64_t, const char *, int);
typedef void (*send_result_struct_fn)(uint64_t, const char *, void *, int);
typedef void (*send_buffer_fn)(uint64_t, const char *, void *, int);
typedef void (*send_result_buffer_fn)(uint64_t, const char *, int, void *, int);
typedef void (*send_result_struct_buffer_fn)(uint64_t, const char *, void *, int, void *, int);
typedef void (*send_void_method_fn)(uint64_t, int);

static send_message_fn on_message;
static send_struct_fn on_struct;
static send_result_fn on_result;
static send_result_struct_fn on_result_struct;
static send_buffer_fn on_buffer;
static send_result_buffer_fn on_result_buffer;
static send_result_struct_buffer_fn on_result_struct_buffer;
static send_void_method_fn on_void_method;

void setApolloSendMessageCallback(send_message_fn f) { on_message = f; }
void setApolloSendStructCallback(send_struct_fn f) { on_struct = f; }
void setApolloSendResultCallback(send_result_fn f) { on_result = f; }
void setApolloSendResultStructCallback(send_result_struct_fn f) { on_result_struct = f; }
void setApolloSendBufferCallback(send_buffer_fn f) { on_buffer = f; }
void setApolloSendResultBufferCallback(send_result_buffer_fn f) { on_result_buffer = f; }
void setApolloSendResultStructBufferCallback(send_result_struct_buffer_fn f) { on_result_struct_buffer = f; }
void setApolloSendVoidMethodCallback(send_void_method_fn f) { on_void_method = f; }

enum form { MESSAGE, STRUCT, RESULT, RESULT_STRUCT, BUFFER, RESULT_BUFFER, RESULT_STRUCT_BUFFER, VOID_METHOD };

/* One callback waiting for delivery, with its own copies of the caller's strings and buffers. */
struct event {
    enum form form;
    uint64_t object_id;
    char *function;
    char *param;
    void *pointer;
    int value;
    void *first;
    int first_len;
    void *second;
    int second_len;
    struct event *next;
};

static pthread_mutex_t queue_lock = PTHREAD_MUTEX_INITIALIZER;
static struct event *queue_head;
static struct event *queue_tail;
static int ui_update_enabled;

static char *copy_string(const char *s)
{
    return s == NULL ? NULL : strdup(s);
}

/* A null pointer stays null; anything else is copied, so an empty buffer is still non-null. */
static void *copy_buffer(const void *data, int len)
{
    void *copy;
    if (data == NULL) {
        return NULL;
    }
    copy = malloc(len > 0 ? (size_t)len : 1);
    if (len > 0) {
        memcpy(copy, data, (size_t)len);
    }
    return copy;
}

static void free_event(struct event *e)
{
    free(e->function);
    free(e->param);
    free(e->first);
    free(e->second);
    free(e);
}

static void deliver(struct event *e)
{
    switch (e->form) {
    case MESSAGE:
        if (on_message) on_message(e->object_id, e->function, e->param);
        break;
    case STRUCT:
        if (on_struct) on_struct(e->object_id, e->function, e->pointer);
        break;
    case RESULT:
        if (on_result) on_result(e->object_id, e->function, e->value);
        break;
    case RESULT_STRUCT:
        if (on_result_struct) on_result_struct(e->object_id, e->function, e->first, e->first_len);
        break;
    case BUFFER:
        if (on_buffer) on_buffer(e->object_id, e->function, e->first, e->first_len);
        break;
    case RESULT_BUFFER:
        if (on_result_buffer) on_result_buffer(e->object_id, e->function, e->value, e->first, e->first_len);
        break;
    case RESULT_STRUCT_BUFFER:
        if (on_result_struct_buffer)
            on_result_struct_buffer(e->object_id, e->function, e->first, e->first_len, e->second, e->second_len);
        break;
    case VOID_METHOD:
        if (on_void_method) on_void_method(e->object_id, e->value);
        break;
    }
    free_event(e);
}

/* Queues the event once UI update is enabled; before that it is delivered at once. */
static void post(struct event *e)
{
    pthread_mutex_lock(&queue_lock);
    if (!ui_update_enabled) {
        pthread_mutex_unlock(&queue_lock);
        deliver(e);
        return;
    }
    e->next = NULL;
    if (queue_tail) {
        queue_tail->next = e;
    } else {
        queue_head = e;
    }
    queue_tail = e;
    pthread_mutex_unlock(&queue_lock);
}

static struct event *new_event(enum form form, uint64_t object_id, const char *function)
{
    struct event *e = calloc(1, sizeof *e);
    e->form = form;
    e->object_id = object_id;
    e->function = copy_string(function);
    return e;
}

void abase_target_unity_enable_ui_update(void)
{
    pthread_mutex_lock(&queue_lock);
    ui_update_enabled = 1;
    pthread_mutex_unlock(&queue_lock);
}

/* Empties the queue and hands back what it held, in order. */
static struct event *take_queue(void)
{
    struct event *e;
    pthread_mutex_lock(&queue_lock);
    e = queue_head;
    queue_head = queue_tail = NULL;
    pthread_mutex_unlock(&queue_lock);
    return e;
}

/* Delivers, in order and on the calling thread, every callback that waits. */
void abase_target_unity_update(void)
{
    struct event *e = take_queue();
    while (e) {
        struct event *next = e->next;
        deliver(e);
        e = next;
    }
}

static int read_int(const unsigned char *data, int len, int *pos, int64_t *out, int size)
{
    uint64_t value = 0;
    int i;
    if (len - *pos < size) {
        return 0;
    }
    for (i = 0; i < size; i++) {
        value = (value << 8) | data[(*pos)++];
    }
    *out = size == 4 ? (int64_t)(int32_t)(uint32_t)value : (int64_t)value;
    return 1;
}

static int read_string(const unsigned char *data, int len, int *pos, char **out)
{
    int64_t count;
    if (!read_int(data, len, pos, &count, 4) || count < 0 || count > len - *pos) {
        return 0;
    }
    *out = malloc((size_t)count + 1);
    memcpy(*out, data + *pos, (size_t)count);
    (*out)[count] = '\0';
    *pos += (int)count;
    return 1;
}

/*
 * Reads an InitializeInfo as ApolloBufferWriter lays it out (string PluginName, long GameId,
 * string GameKey, big-endian). Returns 0, or 1 (ErrorCode.InvalidArgument) for a buffer that ends
 * before the three fields are read.
 */
int gcloud_init(const unsigned char *data, int len)
{
    int pos = 0;
    char *plugin = NULL;
    char *key = NULL;
    int64_t game_id = 0;
    int ok = data != NULL && read_string(data, len, &pos, &plugin) && read_int(data, len, &pos, &game_id, 8)
        && read_string(data, len, &pos, &key);
    if (ok) {
        printf("gcloud_init: game id %lld, game key %s\n", (long long)game_id, key);
        fflush(stdout);
    }
    free(plugin);
    free(key);
    return ok ? 0 : 1;
}

/* Drops the callbacks that still wait, so none is delivered after it, and prints that it quit. */
void gcloud_quit(void)
{
    struct event *e = take_queue();
    while (e) {
        struct event *next = e->next;
        free_event(e);
        e = next;
    }
    printf("gcloud_quit\n");
    fflush(stdout);
}

void gcloud_stub_send_message(uint64_t object_id, const char *function, const char *param)
{
    struct event *e = new_event(MESSAGE, object_id, function);
    e->param = copy_string(param);
    post(e);
}

void gcloud_stub_send_struct(uint64_t object_id, const char *function, void *param)
{
    struct event *e = new_event(STRUCT, object_id, function);
    e->pointer = param;
    post(e);
}

void gcloud_stub_send_result(uint64_t object_id, const char *function, int result)
{
    struct event *e = new_event(RESULT, object_id, function);
    e->value = result;
    post(e);
}

void gcloud_stub_send_result_struct(uint64_t object_id, const char *function, const void *result_buffer, int result_len)
{
    struct event *e = new_event(RESULT_STRUCT, object_id, function);
    e->first = copy_buffer(result_buffer, result_len);
    e->first_len = result_len;
    post(e);
}

void gcloud_stub_send_buffer(uint64_t object_id, const char *function, const void *buffer, int len)
{
    struct event *e = new_event(BUFFER, object_id, function);
    e->first = copy_buffer(buffer, len);
    e->first_len = len;
    post(e);
}

void gcloud_stub_send_result_buffer(uint64_t object_id, const char *function, int result, const void *buffer, int len)
{
    struct event *e = new_event(RESULT_BUFFER, object_id, function);
    e->value = result;
    e->first = copy_buffer(buffer, len);
    e->first_len = len;
    post(e);
}

void gcloud_stub_send_result_struct_buffer(uint64_t object_id, const char *function, const void *result_buffer,
                                           int result_len, const void *buffer, int len)
{
    struct event *e = new_event(RESULT_STRUCT_BUFFER, object_id, function);
    e->first = copy_buffer(result_buffer, result_len);
    e->first_len = result_len;
    e->second = copy_buffer(buffer, len);
    e->second_len = len;
    post(e);
}

void gcloud_stub_send_void_method(uint64_t object_id, int method_id)
{
    struct event *e = new_event(VOID_METHOD, object_id, NULL);
    e->value = method_id;
    post(e);
}
