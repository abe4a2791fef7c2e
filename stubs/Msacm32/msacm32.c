/*
 * Stand-in for Windows' Audio Compression Manager (Msacm32.dll), which Linux and Mono do not have.
 * It holds only the calls NAudio's MP3 reader (Mp3FileReader through AcmMp3FrameDecompressor) makes,
 * with the signatures of NAudio's AcmInterop, and decodes MPEG audio to 16-bit PCM with libmpg123.
 * NAudio.dll.config beside NAudio.dll maps Msacm32.dll to this library.
 */
#include <stdint.h>
#include <stdlib.h>
#include <mpg123.h>

#define MMSYSERR_NOERROR 0
#define MMSYSERR_ERROR 1
#define MMSYSERR_NOMEM 7
#define MMSYSERR_NOTSUPPORTED 8
#define ACMERR_NOTPOSSIBLE 512

#define WAVE_FORMAT_PCM 1
#define WAVE_FORMAT_MPEGLAYER3 0x55
#define ACM_STREAMSIZEF_SOURCE 0
#define ACM_STREAMCONVERTF_START 0x10
#define ACMSTREAMHEADER_STATUSF_DONE 0x00010000
#define ACMSTREAMHEADER_STATUSF_PREPARED 0x00020000

/* A layer III frame carries at most 24 samples a byte (576 samples in 24 bytes: MPEG-2, 8 kbit/s, 24 kHz) */
#define MAX_SAMPLES_PER_BYTE 24
#define MAX_FRAME_SAMPLES 1152

typedef struct
{
    uint16_t wFormatTag;
    uint16_t nChannels;
    uint32_t nSamplesPerSec;
    uint32_t nAvgBytesPerSec;
    uint16_t nBlockAlign;
    uint16_t wBitsPerSample;
    uint16_t cbSize;
} __attribute__((packed)) WAVEFORMATEX;

/* NAudio's AcmStreamHeaderStruct */
typedef struct
{
    uint32_t cbStruct;
    uint32_t fdwStatus;
    uintptr_t dwUser;
    uint8_t *pbSrc;
    uint32_t cbSrcLength;
    uint32_t cbSrcLengthUsed;
    uintptr_t dwSrcUser;
    uint8_t *pbDst;
    uint32_t cbDstLength;
    uint32_t cbDstLengthUsed;
    uintptr_t dwDstUser;
} ACMSTREAMHEADER;

typedef struct
{
    mpg123_handle *decoder;
    uint32_t blockAlign;
} AcmStream;

static int IsPcmOf(const WAVEFORMATEX *pcm, const WAVEFORMATEX *mp3)
{
    return pcm->wFormatTag == WAVE_FORMAT_PCM && pcm->wBitsPerSample == 16
        && pcm->nChannels == mp3->nChannels && pcm->nSamplesPerSec == mp3->nSamplesPerSec;
}

/* The PCM format an MP3 format decodes to: 16-bit at the MP3's rate and channels */
uint32_t acmFormatSuggest(intptr_t hadid, const WAVEFORMATEX *pwfxSrc, WAVEFORMATEX *pwfxDst, uint32_t cbwfxDst, uint32_t fdwSuggest)
{
    if (pwfxSrc->wFormatTag != WAVE_FORMAT_MPEGLAYER3 || cbwfxDst < sizeof(WAVEFORMATEX))
    {
        return ACMERR_NOTPOSSIBLE;
    }
    pwfxDst->wFormatTag = WAVE_FORMAT_PCM;
    pwfxDst->nChannels = pwfxSrc->nChannels;
    pwfxDst->nSamplesPerSec = pwfxSrc->nSamplesPerSec;
    pwfxDst->wBitsPerSample = 16;
    pwfxDst->nBlockAlign = pwfxSrc->nChannels * 2;
    pwfxDst->nAvgBytesPerSec = pwfxSrc->nSamplesPerSec * pwfxDst->nBlockAlign;
    pwfxDst->cbSize = 0;
    return MMSYSERR_NOERROR;
}

uint32_t acmStreamOpen(intptr_t *phas, intptr_t had, const WAVEFORMATEX *pwfxSrc, const WAVEFORMATEX *pwfxDst, void *pwfltr, uintptr_t dwCallback, uintptr_t dwInstance, uint32_t fdwOpen)
{
    if (pwfxSrc->wFormatTag != WAVE_FORMAT_MPEGLAYER3 || !IsPcmOf(pwfxDst, pwfxSrc))
    {
        return ACMERR_NOTPOSSIBLE;
    }
    int error;
    mpg123_handle *decoder = mpg123_new(NULL, &error);
    AcmStream *stream = malloc(sizeof(AcmStream));
    if (decoder == NULL || stream == NULL)
    {
        mpg123_delete(decoder);
        free(stream);
        return MMSYSERR_NOMEM;
    }
    // Every frame gives all its samples, as NAudio counts them, in the one format NAudio asked for
    mpg123_param(decoder, MPG123_REMOVE_FLAGS, MPG123_GAPLESS, 0);
    mpg123_param(decoder, MPG123_ADD_FLAGS, MPG123_QUIET, 0);
    mpg123_format_none(decoder);
    mpg123_format(decoder, pwfxDst->nSamplesPerSec, pwfxDst->nChannels == 1 ? MPG123_MONO : MPG123_STEREO, MPG123_ENC_SIGNED_16);
    if (mpg123_open_feed(decoder) != MPG123_OK)
    {
        mpg123_delete(decoder);
        free(stream);
        return MMSYSERR_ERROR;
    }
    stream->decoder = decoder;
    stream->blockAlign = pwfxDst->nBlockAlign;
    *phas = (intptr_t)stream;
    return MMSYSERR_NOERROR;
}

/* The output buffer that holds what one convert of cbInput source bytes can write */
uint32_t acmStreamSize(intptr_t has, uint32_t cbInput, uint32_t *pdwOutputBytes, uint32_t fdwSize)
{
    AcmStream *stream = (AcmStream *)has;
    if (fdwSize != ACM_STREAMSIZEF_SOURCE)
    {
        return MMSYSERR_NOTSUPPORTED;
    }
    // The decoder may still hold a frame or two from the last convert
    *pdwOutputBytes = (cbInput * MAX_SAMPLES_PER_BYTE + 2 * MAX_FRAME_SAMPLES) * stream->blockAlign;
    return MMSYSERR_NOERROR;
}

uint32_t acmStreamPrepareHeader(intptr_t has, ACMSTREAMHEADER *pash, uint32_t fdwPrepare)
{
    pash->fdwStatus |= ACMSTREAMHEADER_STATUSF_PREPARED;
    return MMSYSERR_NOERROR;
}

uint32_t acmStreamUnprepareHeader(intptr_t has, ACMSTREAMHEADER *pash, uint32_t fdwUnprepare)
{
    pash->fdwStatus &= ~ACMSTREAMHEADER_STATUSF_PREPARED;
    return MMSYSERR_NOERROR;
}

/* Drops the input and output the decoder holds */
uint32_t acmStreamReset(intptr_t has, uint32_t fdwReset)
{
    AcmStream *stream = (AcmStream *)has;
    return mpg123_open_feed(stream->decoder) == MPG123_OK ? MMSYSERR_NOERROR : MMSYSERR_ERROR;
}

/* Takes all the source bytes and writes the PCM of every whole frame the decoder then holds */
uint32_t acmStreamConvert(intptr_t has, ACMSTREAMHEADER *pash, uint32_t fdwConvert)
{
    AcmStream *stream = (AcmStream *)has;
    if ((fdwConvert & ACM_STREAMCONVERTF_START) && acmStreamReset(has, 0) != MMSYSERR_NOERROR)
    {
        return MMSYSERR_ERROR;
    }
    size_t written = 0;
    size_t done;
    int result = mpg123_decode(stream->decoder, pash->pbSrc, pash->cbSrcLength, pash->pbDst, pash->cbDstLength, &done);
    written += done;
    while ((result == MPG123_NEW_FORMAT || (result == MPG123_OK && done > 0)) && written < pash->cbDstLength)
    {
        result = mpg123_decode(stream->decoder, NULL, 0, pash->pbDst + written, pash->cbDstLength - written, &done);
        written += done;
    }
    if (result == MPG123_ERR)
    {
        return MMSYSERR_ERROR;
    }
    pash->cbSrcLengthUsed = pash->cbSrcLength;
    pash->cbDstLengthUsed = (uint32_t)written;
    pash->fdwStatus |= ACMSTREAMHEADER_STATUSF_DONE;
    return MMSYSERR_NOERROR;
}

uint32_t acmStreamClose(intptr_t has, uint32_t fdwClose)
{
    AcmStream *stream = (AcmStream *)has;
    mpg123_delete(stream->decoder);
    free(stream);
    return MMSYSERR_NOERROR;
}
