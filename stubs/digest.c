/* Replacement for the host library's RFC 2617 Digest functions, hashing with libcrypto's MD5.
 * HA1 = MD5(user:realm:password), for "MD5-sess" MD5(HA1:nonce:cnonce); the response is
 * MD5(HA1:nonce:nc:cnonce:qop:HA2) with a qop, else MD5(HA1:nonce:HA2), where
 * HA2 = MD5(method:uri), with ":" H(entity) appended for qop "auth-int". Results are 32
 * lower-case hex digits. */
#include <openssl/evp.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static void md5_hex(const char *text, char *hex)
{
    unsigned char digest[16];
    EVP_Digest(text, strlen(text), digest, NULL, EVP_md5(), NULL);
    for (int i = 0; i < 16; i++)
        sprintf(hex + 2 * i, "%02x", digest[i]);
}

void DigestCalcHA1(const char *algorithm, const char *user, const char *realm, const char *password,
                   const char *nonce, const char *cnonce, char *ha1)
{
    char text[1024];
    snprintf(text, sizeof text, "%s:%s:%s", user, realm, password);
    md5_hex(text, ha1);
    if (strcasecmp(algorithm, "md5-sess") == 0) {
        snprintf(text, sizeof text, "%s:%s:%s", ha1, nonce, cnonce);
        md5_hex(text, ha1);
    }
}

void DigestCalcResponse(const char *ha1, const char *nonce, const char *nonce_count, const char *cnonce,
                        const char *qop, const char *method, const char *uri, const char *entity_hash, char *response)
{
    char text[1024], ha2[33];
    snprintf(text, sizeof text, "%s:%s%s%s", method, uri, strcasecmp(qop, "auth-int") == 0 ? ":" : "",
             strcasecmp(qop, "auth-int") == 0 ? entity_hash : "");
    md5_hex(text, ha2);
    if (*qop)
        snprintf(text, sizeof text, "%s:%s:%s:%s:%s:%s", ha1, nonce, nonce_count, cnonce, qop, ha2);
    else
        snprintf(text, sizeof text, "%s:%s:%s", ha1, nonce, ha2);
    md5_hex(text, response);
}
