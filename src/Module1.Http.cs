/*
 * Reads the camera's settings over HTTP. InitializeVivotekHttpClient copies address, port,
 * credentials and timeout into fixed fields and looks up the camera's IP; only after that lookup
 * succeeds does it read resolutions, audio inputs, the RTSP port and stream definitions. Every
 * parameter read goes through GetCameraParameter, which sends a getparam.cgi query via
 * SendHttpQuery and keeps the text between the reply's single quotes. The stream array's address
 * sits at +612 until ShutdownVivotekHttpClient frees it.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

// The camera's HTTP client: its construction and the query the other members go through.
internal partial class Module1
{
    internal static unsafe e_QSR_RESULT InitializeVivotekHttpClient(CqhVivotekHttpClient* _Myself, sbyte* pAddress, ushort nPort, sbyte* pUserName, sbyte* pPassword, int nTimeout)
    {
        *(int*)((nint)_Myself + 4) = nPort;
        // Copies are bounded at 16 bytes for the address and 256 for each of user and password.
        strcpy_s((sbyte*)((nint)_Myself + 8), 16u, pAddress);
        strcpy_s((sbyte*)((nint)_Myself + 24), 256u, pUserName);
        strcpy_s((sbyte*)((nint)_Myself + 280), 256u, pPassword);
        *(int*)((nint)_Myself + 620) = nTimeout;
        EnableUnsafeHeaderParsing(_Myself);
        // On a failed lookup the method returns early, leaving the capability fields, the RTSP
        // port and +612 at the zeros AllocateZeroed gave them.
        e_QSR_RESULT result = GetCameraIpAddress(_Myself);
        if (result != e_QSR_RESULT.QS_RESULT_OK)
        {
            return result;
        }
        ParseResolutions(_Myself, GetCameraParameter(_Myself, "capability_videoin_c0_resolution"));
        int.TryParse(GetCameraParameter(_Myself, "capability_naudioin"), out *(int*)((nint)_Myself + 628));
        *(ushort*)((nint)_Myself + 632) = (ushort)GetRtspPort(_Myself);
        // Each stream's definitions are read once, into an array grown by one record a stream.
        s_VivotekRtspStreamDefinitions definitions;
        s_VivotekRtspStreamDefinitions* array = (s_VivotekRtspStreamDefinitions*)AllocateMemory(0u);
        for (int streams = 0; GetStreamDefinitions(_Myself, streams, &definitions); streams++)
        {
            // Each step allocates room for one more record, copies the old ones and frees the old
            // array: with two records read, the third step allocates 3, copies 2 and stores the
            // new one at index 2.
            s_VivotekRtspStreamDefinitions* grown = (s_VivotekRtspStreamDefinitions*)AllocateMemory((uint)((streams + 1) * sizeof(s_VivotekRtspStreamDefinitions)));
            CopyMemory(grown, array, (uint)(streams * sizeof(s_VivotekRtspStreamDefinitions)));
            grown[streams] = definitions;
            delete(array);
            array = grown;
        }
        *(int*)((nint)_Myself + 612) = (int)array;
        return e_QSR_RESULT.QS_RESULT_OK;
    }

    internal static unsafe void ShutdownVivotekHttpClient(CqhVivotekHttpClient* _Myself)
    {
        delete(*(void**)((nint)_Myself + 612));
        delete(_Myself);
    }

    // The value of one camera parameter, or "" when the reply is not one key='value' line.
    internal static unsafe string GetCameraParameter(CqhVivotekHttpClient* _Myself, string sName)
    {
        string sResponse = null;
        if (SendHttpQuery(_Myself, "cgi-bin/admin/getparam.cgi?" + sName, ref sResponse, null, true) != e_QSR_RESULT.QS_RESULT_OK || string.IsNullOrEmpty(sResponse))
        {
            return "";
        }
        string[] array = sResponse.Split('\'');
        // "key='value'\n" splits into three parts and yields value. A value that contains a quote
        // splits into more parts and yields "".
        return array.Length == 3 ? array[1] : "";
    }

    internal static unsafe e_QSR_RESULT SendHttpQuery(CqhVivotekHttpClient* _Myself, string sCommand, ref string sResponse, s_DebugEntity* pDebugEntity, [MarshalAs(UnmanagedType.U1)] bool bReadResponse)
    {
        // A failed request is logged by SendHttpCommandString and gives a null response.
        HttpWebResponse response = SendHttpCommandString(_Myself, sCommand, pDebugEntity);
        // A failed request returns QS_RESULT_ERR_COMMUNICATION and leaves sResponse unchanged.
        if (response == null)
        {
            return e_QSR_RESULT.QS_RESULT_ERR_COMMUNICATION;
        }
        using (response)
        {
            if (bReadResponse)
            {
                using StreamReader reader = new StreamReader(response.GetResponseStream());
                sResponse = reader.ReadToEnd();
            }
        }
        return e_QSR_RESULT.QS_RESULT_OK;
    }

    internal static unsafe void LogHttpError(CqhVivotekHttpClient* _Myself, string sWhere, string sMessage, s_DebugEntity* pDebugEntity)
    {
        LogMessage(string.Format("{0} ({1}:{2}): {3}", sWhere, new string((sbyte*)((nint)_Myself + 8)), *(int*)((nint)_Myself + 4), sMessage));
    }

    internal static unsafe int GetCodecStreamIndex(CqhVivotekHttpClient* _Myself, e_QS_FrameFormat eFrameFormat)
    {
        string sCodec = FrameFormatToCodec(_Myself, eFrameFormat);
        string sCodecType;
        // Streams are checked in index order, and the first empty codectype ends the search with
        // -1.
        for (int i = 0; (sCodecType = GetCameraParameter(_Myself, $"videoin_c0_s{i}_codectype")) != ""; i++)
        {
            if (sCodecType == sCodec)
            {
                return i;
            }
        }
        return -1;
    }
}
