/*
 * Fills a zeroed tunnel record with the camera's auth-mode flags and the Digest challenge's
 * fields, then builds an Authorization header from them into the same record. The initializer
 * writes each known challenge field into its 256-byte slot, and the header builder reads the slots
 * back by fixed offsets. The order of DigestChallengeFields and the builder's offsets must
 * therefore agree.
 */
using System;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

// The authorised tunnel's header: Basic, or Digest (RFC 2617) from the camera's challenge.
internal partial class Module1
{
    // The challenge's fields, each in a 256-byte slot from +6, in this order.
    internal static readonly string[] DigestChallengeFields = { "realm", "nonce", "qop", "algorithm", "opaque", "uri" };

    // sAuthMode is the camera's RTSP auth mode (GetRtspAuthMode); sChallenge the camera's
    // WWW-Authenticate value for Digest; sUri the URI that the requests name.
    internal static unsafe CqhVivotekAuthorizedTunnel* InitializeVivotekAuthorizedTunnel(CqhVivotekAuthorizedTunnel* _Myself, string sAuthMode, string sChallenge, string sUri)
    {
        // Zeroing leaves any field missing from the challenge as an empty string, which the
        // builder's checks then leave out of the header.
        memset(_Myself, 0, (uint)sizeof(CqhVivotekAuthorizedTunnel));
        *(sbyte*)((nint)_Myself + 4) = (sbyte)(sAuthMode == "Basic" ? 1 : 0);
        *(sbyte*)((nint)_Myself + 5) = (sbyte)(sAuthMode == "Digest" ? 1 : 0);
        // Quotes are optional and a value stops at a quote or comma, so qop="auth,auth-int" stores
        // auth. A null challenge gives no matches.
        foreach (Match match in Regex.Matches(sChallenge ?? "", "(\\w+)=\"?([^\",]*)\"?"))
        {
            // Names are lowercased, and unknown ones such as stale give -1 and are skipped. A
            // repeated name overwrites the earlier one.
            int slot = Array.IndexOf(DigestChallengeFields, match.Groups[1].Value.ToLowerInvariant());
            if (slot >= 0)
            {
                CopyToBuffer((sbyte*)((nint)_Myself + 6 + slot * 256), 256u, match.Groups[2].Value);
            }
        }
        // The uri slot always ends up as sUri, overwriting any uri the challenge held.
        CopyToBuffer((sbyte*)((nint)_Myself + 6 + 5 * 256), 256u, sUri);
        return _Myself;
    }

    internal static unsafe void CopyToBuffer(sbyte* pBuffer, uint nSize, string sValue)
    {
        IntPtr value = Marshal.StringToHGlobalAnsi(sValue);
        strcpy_s(pBuffer, nSize, (sbyte*)value.ToPointer());
        Marshal.FreeHGlobal(value);
    }

    internal static unsafe void BuildDigestAuthorization(CqhVivotekAuthorizedTunnel* _Myself, sbyte* pszMethod, sbyte* pszUserName, sbyte* pszPassword)
    {
        sbyte* realm = (sbyte*)((nint)_Myself + 6);
        sbyte* nonce = (sbyte*)((nint)_Myself + 262);
        sbyte* qop = (sbyte*)((nint)_Myself + 518);
        sbyte* algorithm = (sbyte*)((nint)_Myself + 774);
        sbyte* opaque = (sbyte*)((nint)_Myself + 1030);
        sbyte* uri = (sbyte*)((nint)_Myself + 1286);
        // ha1 and response are sized for a 32-character hex digest plus terminator, and cnonce and
        // nonceCount for the 16 and 8 characters written below.
        sbyte* ha1 = stackalloc sbyte[33];
        sbyte* response = stackalloc sbyte[33];
        sbyte* cnonce = stackalloc sbyte[17];
        sbyte* nonceCount = stackalloc sbyte[9];
        sbyte* entity = stackalloc sbyte[1];
        *entity = 0;
        // The N format gives 32 hex digits, so the first 16 fill the 17-byte cnonce with its
        // terminator, fresh for each header.
        CopyToBuffer(cnonce, 17u, Guid.NewGuid().ToString("N").Substring(0, 16));
        CopyToBuffer(nonceCount, 9u, "00000001");
        DigestCalcHA1(algorithm, pszUserName, realm, pszPassword, nonce, cnonce, ha1);
        DigestCalcResponse(ha1, nonce, nonceCount, cnonce, qop, pszMethod, uri, entity, response);
        string header = $"Authorization: Digest username=\"{new string(pszUserName)}\", realm=\"{new string(realm)}\", nonce=\"{new string(nonce)}\", uri=\"{new string(uri)}\", response=\"{new string(response)}\"";
        if (*qop != 0)
        {
            header += $", qop={new string(qop)}, nc={new string(nonceCount)}, cnonce=\"{new string(cnonce)}\"";
        }
        if (*opaque != 0)
        {
            header += $", opaque=\"{new string(opaque)}\"";
        }
        if (*algorithm != 0)
        {
            header += $", algorithm={new string(algorithm)}";
        }
        // The 1024-byte header slot ends the record: 1542 + 1024 = 2566.
        CopyToBuffer((sbyte*)((nint)_Myself + 1542), 1024u, header + "\r\n");
    }
}
