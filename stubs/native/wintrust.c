/* Stand-in for Windows' wintrust.dll (built as libwintrust.so, which Mono loads for
 * [DllImport("wintrust.dll")]). Only WinVerifyTrust for a file (WTD_CHOICE_FILE) is here, and it
 * checks no signature. Its plain rule: a file is trusted when it is a regular file owned by root
 * that neither its group nor others may write, as the system's own programs are here. */
#include <stdint.h>
#include <stdlib.h>
#include <sys/stat.h>

#define WTD_CHOICE_FILE 1
#define TRUST_E_NOSIGNATURE ((int32_t)0x800B0100)
#define TRUST_E_SUBJECT_NOT_TRUSTED ((int32_t)0x800B0004)
#define ERROR_INVALID_PARAMETER 87

typedef struct {
    uint32_t cbStruct;
    const uint16_t *pcwszFilePath;
    void *hFile;
    void *pgKnownSubject;
} WINTRUST_FILE_INFO;

typedef struct {
    uint32_t cbStruct;
    void *pPolicyCallbackData;
    void *pSIPClientData;
    uint32_t dwUIChoice;
    uint32_t fdwRevocationChecks;
    uint32_t dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
    /* The members after the union are not read. */
} WINTRUST_DATA;

/* UTF-16 to UTF-8, for the characters of the basic plane. */
static char *to_utf8(const uint16_t *text)
{
    size_t length = 0, j = 0;
    char *out;
    while (text[length]) length++;
    if ((out = malloc(length * 3 + 1)) == NULL) return NULL;
    for (size_t i = 0; i < length; i++) {
        uint16_t c = text[i];
        if (c < 0x80) {
            out[j++] = (char)c;
        } else if (c < 0x800) {
            out[j++] = (char)(0xC0 | (c >> 6));
            out[j++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[j++] = (char)(0xE0 | (c >> 12));
            out[j++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[j++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[j] = '\0';
    return out;
}

int32_t WinVerifyTrust(void *hwnd, void *actionId, WINTRUST_DATA *data)
{
    struct stat st;
    char *path;
    int trusted;
    (void)hwnd; (void)actionId;
    if (data == NULL || data->dwUnionChoice != WTD_CHOICE_FILE || data->pFile == NULL || data->pFile->pcwszFilePath == NULL)
        return ERROR_INVALID_PARAMETER;
    if ((path = to_utf8(data->pFile->pcwszFilePath)) == NULL)
        return ERROR_INVALID_PARAMETER;
    if (stat(path, &st) != 0) {
        free(path);
        return TRUST_E_NOSIGNATURE;
    }
    trusted = S_ISREG(st.st_mode) && st.st_uid == 0 && (st.st_mode & (S_IWGRP | S_IWOTH)) == 0;
    free(path);
    return trusted ? 0 : TRUST_E_SUBJECT_NOT_TRUSTED;
}
