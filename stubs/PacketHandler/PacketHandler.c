/*
 * Stand-in for the maker's PacketHandler.dll (built here by gcc into an ELF shared object of that
 * name). It reads the stand-in server's audio packet, which carries plain PCM (no codec):
 *   u64 session_id, u64 sender_id, u64 seq_id, u64 time, i32 is_encrypted, i32 size, size bytes.
 * An encrypted packet's PCM is XORed with the key bytes set by SetEncryptionKey (the stand-in's
 * cipher, not the maker's).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define MAX_AUDIO 30000

static unsigned char *key_bytes;
static int key_length;

void SetEncryptionKey(const unsigned char *keys, int keyCount)
{
    free(key_bytes);
    key_length = keyCount * 32;
    key_bytes = key_length > 0 ? malloc(key_length) : NULL;
    if (key_bytes)
        memcpy(key_bytes, keys, key_length);
}

void DecompressAudio(const unsigned char *stream, unsigned char *out_audio, uint64_t *sessionID,
                     uint64_t *senderID, uint64_t *seqId, uint64_t *time, int32_t *size, int32_t *is_encrypted)
{
    int32_t length;
    memcpy(sessionID, stream, 8);
    memcpy(senderID, stream + 8, 8);
    memcpy(seqId, stream + 16, 8);
    memcpy(time, stream + 24, 8);
    memcpy(is_encrypted, stream + 32, 4);
    memcpy(&length, stream + 36, 4);
    if (length < 0 || length > MAX_AUDIO) {
        *size = -1;
        return;
    }
    memcpy(out_audio, stream + 40, length);
    if (*is_encrypted && key_length > 0)
        for (int32_t i = 0; i < length; i++)
            out_audio[i] ^= key_bytes[i % key_length];
    *size = length;
}
