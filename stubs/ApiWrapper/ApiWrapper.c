/*
 * Stand-in for the native Enhanced Discovery Engine, ApiWrapper.dll, which
 * WDDeviceDiscovery's EnhancedDiscoveryEngine reaches through P/Invoke. The build compiles it
 * with gcc into libApiWrapper.so, the file mono loads for DllImport("ApiWrapper.dll").
 *
 * It does the engine's work in its plainest form: Start sends, on a thread of its own, one SSDP
 * M-SEARCH for each URN given at Initialize to the address in the environment variable
 * SSDP_ADDRESS ("host:port", default 239.255.255.250:1900). It reports each responder through
 * onDeviceAdded (protocol "UPnP", or what a reply's X-PROTOCOL header names, which the tests
 * use), with what it reads from the device's description at LOCATION and from its REST system
 * information over plain http, and then calls onScanDone. Text crosses the way mono marshals it: string[] and
 * string arrive as UTF-16 pointers, the callback's BSTRs are UTF-16 chars after a uint32 byte
 * count, and the out version is malloc'd UTF-16, which mono frees. Texts are ASCII here (URNs,
 * model numbers, SSDP headers).
 */
#include <arpa/inet.h>
#include <netdb.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <time.h>
#include <unistd.h>

#define ENGINE_VERSION "1.0.0.0"
#define DEFAULT_SSDP_ADDRESS "239.255.255.250:1900"
/* How long a round waits for replies after its M-SEARCHes (MX is 1 second). */
#define SEARCH_WAIT_MS 2000
/* How long a device's http request may take to connect, and then each read of its reply. */
#define HTTP_TIMEOUT_S 2

typedef uint16_t char16;

/* OnDeviceAddedDelegate: 12 BSTRs and one UnmanagedType.Bool (a 4-byte int). */
typedef void (*DeviceAddedCallback)(char16 *ipAddress, char16 *friendlyName, char16 *serialNumber,
    char16 *protocol, int restFailed, char16 *modelDescription, char16 *manufacturer,
    char16 *modelNumber, char16 *presentationURL, char16 *udn, char16 *type, char16 *documentURL,
    char16 *macAddress);
typedef void (*ScanDoneCallback)(void);

/* One search round: what Start hands to its thread, which frees it. */
typedef struct
{
    char **models;
    char **urns;
    int count;
    DeviceAddedCallback onDeviceAdded;
    ScanDoneCallback onScanDone;
    unsigned generation;
} Search;

static pthread_mutex_t _lock = PTHREAD_MUTEX_INITIALIZER;
/* The model number/URN pairs from Initialize: _models[i] pairs with _urns[i]. */
static char **_models;
static char **_urns;
static int _count;
/* Start, Stop and Uninitialize move it on; a round whose number is behind ends without callbacks. */
static unsigned _generation;

/* Text */

/* Copies a UTF-16 string into a malloc'd ASCII one (NULL gives ""). */
static char *Narrow(const char16 *text)
{
    size_t length = 0;
    while (text != NULL && text[length] != 0)
        length++;
    char *result = malloc(length + 1);
    for (size_t i = 0; i < length; i++)
        result[i] = text[i] < 0x80 ? (char)text[i] : '?';
    result[length] = 0;
    return result;
}

/* Copies an ASCII string into malloc'd UTF-16, starting skip bytes into the block. */
static char16 *Widen(const char *text, size_t skip)
{
    size_t length = strlen(text);
    char16 *result = (char16 *)((char *)malloc(skip + (length + 1) * sizeof(char16)) + skip);
    for (size_t i = 0; i <= length; i++)
        result[i] = (unsigned char)text[i];
    return result;
}

/* A BSTR as mono reads it: the chars, preceded by their byte count as a uint32. */
static char16 *NewBstr(const char *text)
{
    char16 *chars = Widen(text, sizeof(uint32_t));
    ((uint32_t *)chars)[-1] = (uint32_t)(strlen(text) * sizeof(char16));
    return chars;
}

static void FreeBstr(char16 *chars)
{
    free((uint32_t *)chars - 1);
}

static char **CopyList(char **list, int count)
{
    char **copy = calloc(count > 0 ? count : 1, sizeof(char *));
    for (int i = 0; i < count; i++)
        copy[i] = strdup(list[i]);
    return copy;
}

static void FreeList(char **list, int count)
{
    for (int i = 0; list != NULL && i < count; i++)
        free(list[i]);
    free(list);
}

/* Copies the value of the header called name (any case) from an SSDP reply; "" when absent. */
static void Header(const char *reply, const char *name, char *value, size_t size)
{
    size_t nameLength = strlen(name);
    value[0] = 0;
    for (const char *line = reply; line != NULL; line = strchr(line, '\n') != NULL ? strchr(line, '\n') + 1 : NULL)
    {
        if (strncasecmp(line, name, nameLength) == 0 && line[nameLength] == ':')
        {
            const char *start = line + nameLength + 1;
            start += strspn(start, " \t");
            size_t length = strcspn(start, "\r\n");
            if (length >= size)
                length = size - 1;
            memcpy(value, start, length);
            value[length] = 0;
            return;
        }
    }
}

/* Copies the text of the first <name> element of an XML document; "" when absent. */
static void Element(const char *xml, const char *name, char *value, size_t size)
{
    char open[64], close[64];
    snprintf(open, sizeof open, "<%s>", name);
    snprintf(close, sizeof close, "</%s>", name);
    const char *start = strstr(xml, open);
    const char *end = start != NULL ? strstr(start, close) : NULL;
    size_t length = end != NULL ? (size_t)(end - start) - strlen(open) : 0;
    if (length >= size)
        length = size - 1;
    memcpy(value, end != NULL ? start + strlen(open) : "", length);
    value[length] = 0;
}

/* Looks up "host[:port]" (defaultPort when it has none) for IPv4 sockets of the type; NULL on failure. */
static struct addrinfo *Lookup(const char *address, const char *defaultPort, int socketType)
{
    char host[256];
    snprintf(host, sizeof host, "%s", address);
    char *port = strrchr(host, ':');
    if (port != NULL)
        *port++ = 0;
    struct addrinfo hints = { 0 }, *target = NULL;
    hints.ai_family = AF_INET;
    hints.ai_socktype = socketType;
    return getaddrinfo(host, port != NULL ? port : defaultPort, &hints, &target) == 0 ? target : NULL;
}

/* GETs an http URL ("http://host[:port]/path") and copies the body of a 200 reply; 0 on failure. */
static int HttpGet(const char *url, char *body, size_t size)
{
    char authority[256];
    if (strncasecmp(url, "http://", 7) != 0)
        return 0;
    const char *path = url + 7 + strcspn(url + 7, "/");
    snprintf(authority, sizeof authority, "%.*s", (int)(path - url - 7), url + 7);
    struct addrinfo *target = Lookup(authority, "80", SOCK_STREAM);
    if (target == NULL)
        return 0;

    int sock = socket(AF_INET, SOCK_STREAM, 0);
    struct timeval timeout = { HTTP_TIMEOUT_S, 0 };
    setsockopt(sock, SOL_SOCKET, SO_RCVTIMEO, &timeout, sizeof timeout);
    setsockopt(sock, SOL_SOCKET, SO_SNDTIMEO, &timeout, sizeof timeout);
    char reply[16384];
    size_t length = 0;
    if (connect(sock, target->ai_addr, target->ai_addrlen) == 0)
    {
        char request[1024];
        int requestLength = snprintf(request, sizeof request, "GET %s HTTP/1.0\r\nHost: %s\r\nConnection: close\r\n\r\n",
            path[0] != 0 ? path : "/", authority);
        send(sock, request, requestLength, 0);
        ssize_t received;
        while (length < sizeof reply - 1 && (received = recv(sock, reply + length, sizeof reply - 1 - length, 0)) > 0)
            length += received;
    }
    close(sock);
    freeaddrinfo(target);
    reply[length] = 0;

    const char *content = strstr(reply, "\r\n\r\n");
    if (strncmp(reply, "HTTP/1.", 7) != 0 || strncmp(reply + 8, " 200", 4) != 0 || content == NULL)
        return 0;
    snprintf(body, size, "%s", content + 4);
    return 1;
}

/* Search */

static int IsCurrent(const Search *search)
{
    return __atomic_load_n(&_generation, __ATOMIC_SEQ_CST) == search->generation;
}

static long NowMs(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return now.tv_sec * 1000L + now.tv_nsec / 1000000L;
}

/* Reports one M-SEARCH reply whose ST is one of the URNs, with that URN's model number. */
static void Report(const Search *search, const char *reply, const struct sockaddr_in *from)
{
    char type[256], udn[256], location[512], protocol[32], ip[INET_ADDRSTRLEN];
    Header(reply, "ST", type, sizeof type);
    int i = 0;
    while (i < search->count && strcasecmp(search->urns[i], type) != 0)
        i++;
    if (i == search->count)
        return;

    /* The UDN is the USN up to "::" ("uuid:<id>::<type>"). */
    Header(reply, "USN", udn, sizeof udn);
    char *separator = strstr(udn, "::");
    if (separator != NULL)
        *separator = 0;
    Header(reply, "LOCATION", location, sizeof location);
    /* SSDP finds devices by UPnP. A reply may name another protocol in X-PROTOCOL, which the
       tests use to stand for devices the real engine finds by REST or HNAP. */
    Header(reply, "X-PROTOCOL", protocol, sizeof protocol);
    if (protocol[0] == 0)
        strcpy(protocol, "UPnP");
    inet_ntop(AF_INET, &from->sin_addr, ip, sizeof ip);

    /* What the engine reads from the device: its UPnP description at LOCATION and, from its REST
       API, the MAC address; REST_Failed tells that the REST request failed. */
    char description[16384] = "", information[16384] = "", url[128];
    char friendlyName[256], serialNumber[256], modelDescription[256], manufacturer[256], presentationURL[512], macAddress[64];
    HttpGet(location, description, sizeof description);
    snprintf(url, sizeof url, "http://%s/api/1.0/rest/system_information", ip);
    int restFailed = !HttpGet(url, information, sizeof information);
    Element(description, "friendlyName", friendlyName, sizeof friendlyName);
    Element(description, "serialNumber", serialNumber, sizeof serialNumber);
    Element(description, "modelDescription", modelDescription, sizeof modelDescription);
    Element(description, "manufacturer", manufacturer, sizeof manufacturer);
    Element(description, "presentationURL", presentationURL, sizeof presentationURL);
    Element(information, "mac_address", macAddress, sizeof macAddress);

    /* ipAddress, friendlyName, serialNumber, protocol, modelDescription, manufacturer,
       modelNumber, presentationURL, UDN, type, documentURL, MACAddress */
    const char *values[12] = { ip, friendlyName, serialNumber, protocol, modelDescription, manufacturer,
        search->models[i], presentationURL, udn, type, location, macAddress };
    char16 *b[12];
    for (int v = 0; v < 12; v++)
        b[v] = NewBstr(values[v]);
    search->onDeviceAdded(b[0], b[1], b[2], b[3], restFailed, b[4], b[5], b[6], b[7], b[8], b[9], b[10], b[11]);
    for (int v = 0; v < 12; v++)
        FreeBstr(b[v]);
}

/* One round: an M-SEARCH per URN, the replies until SEARCH_WAIT_MS has passed, then scan done. */
static void *SearchThread(void *argument)
{
    Search *search = argument;
    const char *address = getenv("SSDP_ADDRESS");
    if (address == NULL || address[0] == 0)
        address = DEFAULT_SSDP_ADDRESS;

    struct addrinfo *target = Lookup(address, "1900", SOCK_DGRAM);

    int sock = socket(AF_INET, SOCK_DGRAM, 0);
    for (int i = 0; target != NULL && i < search->count; i++)
    {
        char request[512];
        int length = snprintf(request, sizeof request,
            "M-SEARCH * HTTP/1.1\r\nHOST: %s\r\nMAN: \"ssdp:discover\"\r\nMX: 1\r\nST: %s\r\n\r\n",
            address, search->urns[i]);
        sendto(sock, request, length, 0, target->ai_addr, target->ai_addrlen);
    }
    if (target != NULL)
        freeaddrinfo(target);

    long deadline = NowMs() + SEARCH_WAIT_MS;
    long left;
    while (IsCurrent(search) && (left = deadline - NowMs()) > 0)
    {
        struct pollfd ready = { sock, POLLIN, 0 };
        if (poll(&ready, 1, left > 100 ? 100 : (int)left) <= 0)
            continue;
        char reply[2048];
        struct sockaddr_in from;
        socklen_t fromLength = sizeof from;
        ssize_t length = recvfrom(sock, reply, sizeof reply - 1, 0, (struct sockaddr *)&from, &fromLength);
        if (length <= 0 || !IsCurrent(search))
            continue;
        reply[length] = 0;
        Report(search, reply, &from);
    }
    close(sock);

    if (IsCurrent(search))
        search->onScanDone();
    FreeList(search->models, search->count);
    FreeList(search->urns, search->count);
    free(search);
    return NULL;
}

/* Exports: the P/Invoke signatures of EnhancedDiscoveryEngine.cs (StdCall is cdecl on x64 Linux) */

/* Stores the model number/URN pairs to search for. The stand-in keeps no config and no log. */
void Initialize(const char16 **deviceModels, const char16 **urns, int deviceCount, const char16 *configFile, const char16 *logFile)
{
    (void)configFile;
    (void)logFile;
    pthread_mutex_lock(&_lock);
    FreeList(_models, _count);
    FreeList(_urns, _count);
    _models = calloc(deviceCount > 0 ? deviceCount : 1, sizeof(char *));
    _urns = calloc(deviceCount > 0 ? deviceCount : 1, sizeof(char *));
    for (int i = 0; i < deviceCount; i++)
    {
        _models[i] = Narrow(deviceModels[i]);
        _urns[i] = Narrow(urns[i]);
    }
    _count = deviceCount;
    pthread_mutex_unlock(&_lock);
}

/* Answers the stand-in's own version as malloc'd UTF-16. */
void GetEngineVersion(char16 **version)
{
    *version = Widen(ENGINE_VERSION, 0);
}

/* Starts a search round on a thread of its own; a round still running ends without callbacks. */
void Start(void *onDeviceAdded, void *onScanDone)
{
    Search *search = calloc(1, sizeof(Search));
    pthread_mutex_lock(&_lock);
    search->models = CopyList(_models, _count);
    search->urns = CopyList(_urns, _count);
    search->count = _count;
    pthread_mutex_unlock(&_lock);
    search->onDeviceAdded = (DeviceAddedCallback)onDeviceAdded;
    search->onScanDone = (ScanDoneCallback)onScanDone;
    search->generation = __atomic_add_fetch(&_generation, 1, __ATOMIC_SEQ_CST);

    pthread_t thread;
    pthread_create(&thread, NULL, SearchThread, search);
    pthread_detach(thread);
}

/* Ends the running round: it makes no more callbacks. */
void Stop(void)
{
    __atomic_add_fetch(&_generation, 1, __ATOMIC_SEQ_CST);
}

/* Ends the running round and forgets the pairs. */
void Uninitialize(void)
{
    Stop();
    pthread_mutex_lock(&_lock);
    FreeList(_models, _count);
    FreeList(_urns, _count);
    _models = NULL;
    _urns = NULL;
    _count = 0;
    pthread_mutex_unlock(&_lock);
}
