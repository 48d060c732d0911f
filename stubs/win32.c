/*
 * Stand-in for the Win32 calls of Processo (kernel32.dll: OpenProcess, CloseHandle,
 * QueryFullProcessImageName; advapi32.dll: OpenProcessToken) under Mono on Linux, read from /proc.
 * A process handle is the process id, and a token is the id of the user that owns the process.
 * src/App.config maps both DLLs to libwin32.so, which the build puts beside the exe.
 */
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <sys/stat.h>
#include <unistd.h>

intptr_t OpenProcess(int acesso, int herdar, int id)
{
    char caminho[64];
    struct stat info;
    snprintf(caminho, sizeof caminho, "/proc/%d", id);
    return id > 0 && stat(caminho, &info) == 0 ? id : 0;
}

int CloseHandle(intptr_t h)
{
    return 1;
}

/* Escreve o caminho do executável em UTF-16 e troca *tamanho pelo número de letras. */
int QueryFullProcessImageName(intptr_t h, int flags, uint16_t *nome, int *tamanho)
{
    char link[64], alvo[PATH_MAX];
    snprintf(link, sizeof link, "/proc/%d/exe", (int)h);
    ssize_t n = readlink(link, alvo, sizeof alvo);
    if (n < 0) return 0;
    int letras = 0;
    for (ssize_t i = 0; i < n; )
    {
        unsigned char c = alvo[i];
        int extra = c >= 0xf0 ? 3 : c >= 0xe0 ? 2 : c >= 0xc0 ? 1 : 0;
        uint32_t ponto = extra ? c & (0x3f >> extra) : c;
        for (i++; extra > 0 && i < n; extra--, i++) ponto = (ponto << 6) | (alvo[i] & 0x3f);
        if (letras + (ponto > 0xffff ? 2 : 1) >= *tamanho) return 0;
        if (ponto > 0xffff)
        {
            nome[letras++] = 0xd800 + ((ponto - 0x10000) >> 10);
            nome[letras++] = 0xdc00 + ((ponto - 0x10000) & 0x3ff);
        }
        else nome[letras++] = ponto;
    }
    nome[letras] = 0;
    *tamanho = letras;
    return 1;
}

int OpenProcessToken(intptr_t h, int acesso, intptr_t *token)
{
    char caminho[64];
    struct stat info;
    snprintf(caminho, sizeof caminho, "/proc/%d", (int)h);
    if (stat(caminho, &info) != 0) return 0;
    *token = info.st_uid;
    return 1;
}
