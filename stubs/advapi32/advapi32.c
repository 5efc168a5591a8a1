/* Stand-in: advapi32.dll do Windows (RegOpenKeyExA, RegQueryValueExA, RegCloseKey) para RegistryClass64.
   Lê o registro do Mono: HKEY_LOCAL_MACHINE em $MONO_REGISTRY_PATH/LocalMachine (padrão /etc/mono/registry),
   HKEY_CURRENT_USER em ~/.mono/registry/CurrentUser; uma pasta por chave (nome em minúsculas), valores em
   values.xml. KEY_WOW64_32KEY lê HKLM\SOFTWARE\X em SOFTWARE\Wow6432Node\X, como o Windows 64 bits.
   Os handles têm o tamanho de um ponteiro, como HKEY (KEY_HANDLE + índice, acima de 32 bits). Compilado em libAdvapi32.so;
   libadvapi32.so (a outra grafia do DllImport) só a carrega, para que os handles sejam os mesmos. */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_SUPPORTED 50
#define ERROR_MORE_DATA 234
#define KEY_WOW64_32KEY 0x200
#define KEY_HANDLE ((uintptr_t)1 << (sizeof(uintptr_t) * 8 - 2))

static char *keys[256];

long RegOpenKeyExA(unsigned long hive, const char *sub, unsigned opt, int sam, uintptr_t *result)
{
    char base[4096], *p;
    const char *env = getenv(hive == 0x80000002u ? "MONO_REGISTRY_PATH" : "HOME");
    struct stat st;
    int i;
    *result = 0;
    if (hive == 0x80000002u)
        snprintf(base, sizeof base, "%s/LocalMachine/", env ? env : "/etc/mono/registry");
    else if (hive == 0x80000001u)
        snprintf(base, sizeof base, "%s/.mono/registry/CurrentUser/", env ? env : "");
    else
        return ERROR_INVALID_HANDLE;
    if ((sam & KEY_WOW64_32KEY) && hive == 0x80000002u && !strncasecmp(sub, "software\\", 9)
        && strncasecmp(sub + 9, "wow6432node", 11)) {
        strcat(base, "software/wow6432node/");
        sub += 9;
    }
    p = base + strlen(base);
    snprintf(p, sizeof base - (p - base), "%s", sub ? sub : "");
    for (; *p; p++)
        *p = *p == '\\' ? '/' : tolower((unsigned char)*p);
    if (stat(base, &st) || !S_ISDIR(st.st_mode))
        return ERROR_FILE_NOT_FOUND;
    for (i = 0; i < 256 && keys[i]; i++)
        ;
    if (i == 256)
        return ERROR_NOT_SUPPORTED;
    keys[i] = strdup(base);
    *result = KEY_HANDLE + i;
    return 0;
}

long RegCloseKey(uintptr_t key)
{
    if (key < KEY_HANDLE || key - KEY_HANDLE >= 256 || !keys[key - KEY_HANDLE])
        return ERROR_INVALID_HANDLE;
    free(keys[key - KEY_HANDLE]);
    keys[key - KEY_HANDLE] = NULL;
    return 0;
}

/* Texto do XML até 'end', sem as entidades que o Mono escreve (SecurityElement.Escape). */
static char *unescape(const char *s, const char *end)
{
    static const char *ent[] = { "&lt;", "<", "&gt;", ">", "&amp;", "&", "&quot;", "\"", "&apos;", "'" };
    char *out = malloc(end - s + 1), *o = out;
    int i;
    while (s < end) {
        for (i = 0; i < 10 && strncmp(s, ent[i], strlen(ent[i])); i += 2)
            ;
        if (i < 10) {
            *o++ = ent[i + 1][0];
            s += strlen(ent[i]);
        } else
            *o++ = *s++;
    }
    *o = 0;
    return out;
}

long RegQueryValueExA(uintptr_t key, const char *name, void *reserved, unsigned *type, unsigned char *data, unsigned *size)
{
    char path[4200], *xml, *p, *n, *t, *v = NULL;
    long len, rc = ERROR_FILE_NOT_FOUND;
    unsigned need = 0, kind = 0;
    long long num;
    unsigned char *src = NULL;
    FILE *f;
    if (key < KEY_HANDLE || key - KEY_HANDLE >= 256 || !keys[key - KEY_HANDLE])
        return ERROR_INVALID_HANDLE;
    snprintf(path, sizeof path, "%s/values.xml", keys[key - KEY_HANDLE]);
    if (!(f = fopen(path, "rb")))
        return ERROR_FILE_NOT_FOUND;
    fseek(f, 0, SEEK_END);
    len = ftell(f);
    rewind(f);
    xml = malloc(len + 1);
    xml[fread(xml, 1, len, f)] = 0;
    fclose(f);
    /* <value name="N"\ntype="T">texto</value> ou type="T"/> para texto vazio */
    for (p = xml; (p = strstr(p, "<value name=\"")); ) {
        p += 13;
        n = unescape(p, strchr(p, '"'));
        t = strstr(p, "type=\"") + 6;
        p = strchr(t, '"');
        if (!strcasecmp(n, name ? name : "")) {
            v = p[1] == '/' ? unescape(p, p) : unescape(p + 2, strstr(p, "</value>"));
            if (!strncmp(t, "string\"", 7) || !strncmp(t, "expand\"", 7)) {
                kind = t[0] == 's' ? 1 : 2;
                need = strlen(v) + 1;
                src = (unsigned char *)v;
            } else if (!strncmp(t, "int\"", 4) || !strncmp(t, "qword\"", 6)) {
                kind = t[0] == 'i' ? 4 : 11;
                need = kind == 4 ? 4 : 8;
                num = strtoll(v, NULL, 10); /* little-endian, como no Windows */
                src = (unsigned char *)&num;
            } else
                rc = ERROR_NOT_SUPPORTED;
            free(n);
            break;
        }
        free(n);
    }
    if (kind) {
        if (type)
            *type = kind;
        rc = data && size && *size < need ? ERROR_MORE_DATA : 0;
        if (data && !rc)
            memcpy(data, src, need);
        if (size)
            *size = need;
    }
    free(v);
    free(xml);
    return rc;
}
