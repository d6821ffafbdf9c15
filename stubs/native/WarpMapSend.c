/*
 * Stand-in for WarpMapSend.dll, the projector maker's map transfer library, which can't be had.
 * Each call moves the map files of a folder to or from one store of the projector at ipAddr over
 * TFTP (RFC 1350, octet mode), as "warp<store>/<file>" or "blend<store>/<file>"; the port is the
 * setting PROJECTOR_TFTP_PORT (environment), 69 when unset. Returns 0 on success. Files in the
 * folder are named "<folder>\<file>", as the program writes them.
 */
#include <arpa/inet.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>

static const char *WARP_FILES[] = { "forwardmap.tmp", "reversemap.tmp", 0 };
static const char *PREVIEW_FILES[] = { "previewmap.tmp", 0 };
static const char *BLEND_FILES[] = { "blending.tmp", "Geo-forward0.txt", "Geo-intensity0.txt", 0 };
static const char *WARP_LOAD_FILES[] = { "forwardmap.tmp", 0 };
static const char *BLEND_LOAD_FILES[] = { "Geo-forward0.txt", "Geo-intensity0.txt", 0 };

static int tftp_open(const char *ip, struct sockaddr_in *peer)
{
    const char *port = getenv("PROJECTOR_TFTP_PORT");
    int sock = socket(AF_INET, SOCK_DGRAM, 0);
    struct timeval timeout = { 5, 0 };
    if (sock < 0) return -1;
    setsockopt(sock, SOL_SOCKET, SO_RCVTIMEO, &timeout, sizeof timeout);
    memset(peer, 0, sizeof *peer);
    peer->sin_family = AF_INET;
    peer->sin_port = htons(port && *port ? atoi(port) : 69);
    if (inet_pton(AF_INET, ip, &peer->sin_addr) != 1) { close(sock); return -1; }
    return sock;
}

/* Waits for the packet of the opcode and block; the first answer fixes the server's port. */
static int tftp_receive(int sock, struct sockaddr_in *peer, unsigned char *packet, int opcode, int block)
{
    for (;;) {
        struct sockaddr_in from;
        socklen_t fromLen = sizeof from;
        int n = recvfrom(sock, packet, 516, 0, (struct sockaddr *)&from, &fromLen);
        if (n < 0) return -1;
        if (n < 4 || from.sin_addr.s_addr != peer->sin_addr.s_addr) continue;
        if (packet[1] == 5) return -1;
        if (packet[1] == opcode && ((packet[2] << 8) | packet[3]) == (block & 0xFFFF)) {
            peer->sin_port = from.sin_port;
            return n;
        }
    }
}

/* Sends a request (1 read, 2 write) and moves one file; 0 on success. */
static int tftp_transfer(const char *ip, int opcode, const char *remote, const char *local)
{
    struct sockaddr_in peer;
    unsigned char packet[516];
    int sock = tftp_open(ip, &peer), result = -1;
    FILE *file = fopen(local, opcode == 2 ? "rb" : "wb");
    if (sock < 0 || file == 0) goto done;
    int n = snprintf((char *)packet + 2, sizeof packet - 2, "%s%coctet", remote, 0);
    packet[0] = 0;
    packet[1] = (unsigned char)opcode;
    sendto(sock, packet, n + 3, 0, (struct sockaddr *)&peer, sizeof peer);
    if (opcode == 2) {
        if (tftp_receive(sock, &peer, packet, 4, 0) < 0) goto done;
        for (int block = 1; ; block++) {
            int length = (int)fread(packet + 4, 1, 512, file);
            packet[0] = 0; packet[1] = 3; packet[2] = (unsigned char)(block >> 8); packet[3] = (unsigned char)block;
            sendto(sock, packet, length + 4, 0, (struct sockaddr *)&peer, sizeof peer);
            if (tftp_receive(sock, &peer, packet, 4, block) < 0) goto done;
            if (length < 512) break;
        }
    } else {
        for (int block = 1; ; block++) {
            int length = tftp_receive(sock, &peer, packet, 3, block);
            if (length < 0) goto done;
            fwrite(packet + 4, 1, length - 4, file);
            unsigned char ack[4] = { 0, 4, (unsigned char)(block >> 8), (unsigned char)block };
            sendto(sock, ack, 4, 0, (struct sockaddr *)&peer, sizeof peer);
            if (length < 516) break;
        }
    }
    result = 0;
done:
    if (file) fclose(file);
    if (sock >= 0) close(sock);
    return result;
}

static int transfer_files(int opcode, const char *kind, int store, const char *ipAddr, const char *dirPath, const char **files)
{
    char remote[256], local[4096];
    for (int i = 0; files[i]; i++) {
        snprintf(remote, sizeof remote, "%s%d/%s", kind, store, files[i]);
        snprintf(local, sizeof local, "%s\\%s", dirPath, files[i]);
        if (tftp_transfer(ipAddr, opcode, remote, local) != 0) return -1;
    }
    return 0;
}

int WarpMapSend_UploadFile(int flag, const char *ipAddr, const char *srcPath)
{
    return transfer_files(2, "warp", flag, ipAddr, srcPath, flag == 0 ? PREVIEW_FILES : WARP_FILES);
}

int BlendMapSend_UploadFile(int flag, const char *ipAddr, const char *srcPath)
{
    return transfer_files(2, "blend", flag, ipAddr, srcPath, BLEND_FILES);
}

int WarpMapSend_DownloadFile(int flag, const char *ipAddr, const char *destPath)
{
    return transfer_files(1, "warp", flag, ipAddr, destPath, WARP_LOAD_FILES);
}

int BlendMapSend_DownloadFile(int flag, const char *ipAddr, const char *destPath)
{
    return transfer_files(1, "blend", flag, ipAddr, destPath, BLEND_LOAD_FILES);
}
