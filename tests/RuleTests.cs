/*
 * Checks the native HTTP client's conversions with no camera running: resolution parsing into an
 * eight-slot table, codec names for frame formats, and the PTZ speed and level scales. Calls pass
 * null or a zero-allocated client. Table reads back the width and height pairs that
 * ParseResolutions writes, so each expected table can be compared as one string.
 */
using System;
using Xunit;

// The parsing and conversion rules, which need no device.
public unsafe class RuleTests
{
    /// <summary>
    /// Reads eight slots from the resolution list, each made of two ints eight bytes apart, and
    /// joins them as WxH.
    /// </summary>
    private static string Table(CqhVivotekHttpClient* client)
    {
        string[] slots = new string[8];
        for (int i = 0; i < 8; i++)
        {
            int* slot = (int*)((nint)Module1.GetResolutionList(client) + i * 8);
            slots[i] = $"{slot[0]}x{slot[1]}";
        }
        return string.Join(",", slots);
    }

    [Fact]
    public void RunsAsA32BitProcess()
    {
        // Pointers must be 4 bytes wide, because the fixed field offsets used across these tests
        // depend on pointer size.
        Assert.Equal(4, IntPtr.Size);
    }

    [Fact]
    public void ParseResolutionsFillsEightSlotsInReverse()
    {
        CqhVivotekHttpClient* client = Module1.AllocateZeroed<CqhVivotekHttpClient>();
        // Even split: each entry repeated 8 / count times.
        Module1.ParseResolutions(client, "320x240,640x480");
        // Two entries give 8 / 2 = 4 copies each, and the table lists the later entry first.
        Assert.Equal("640x480,640x480,640x480,640x480,320x240,320x240,320x240,320x240", Table(client));
        // Uneven split: each entry once, the rest filled by copies of earlier entries.
        Module1.ParseResolutions(client, "176x144, 352x288 ,704x576");
        // The spaces around 352x288 are tolerated; three entries do not split eight evenly, so the
        // table holds 2, 3 and 3 copies.
        Assert.Equal("704x576,704x576,352x288,352x288,352x288,176x144,176x144,176x144", Table(client));
        Assert.True(Module1.HasResolution(client, 352, 288));
        // The earlier 320x240 is gone, because each parse replaces the whole table.
        Assert.False(Module1.HasResolution(client, 320, 240));
        // More than 8 entries: the last 8 are kept.
        Module1.ParseResolutions(client, "1x1,2x2,3x3,4x4,5x5,6x6,7x7,8x8,9x9,10x10");
        // With ten entries, 1x1 and 2x2 fall away and the remaining eight fill one slot each,
        // newest first.
        Assert.Equal("10x10,9x9,8x8,7x7,6x6,5x5,4x4,3x3", Table(client));
        Assert.False(Module1.HasResolution(client, 1, 1));
        Assert.False(Module1.IsDigitalPtzEnabled(client));
    }

    [Fact]
    public void NamedSizesMapToTheirSizeAndEnableDigitalPtz()
    {
        CqhVivotekHttpClient* client = Module1.AllocateZeroed<CqhVivotekHttpClient>();
        Module1.ParseResolutions(client, "QCIF,CIF,4CIF,D1");
        // The four names map to the sizes shown, two slots each, newest first.
        Assert.Equal("720x576,720x576,704x576,704x576,352x288,352x288,176x144,176x144", Table(client));
        // Named sizes switch digital PTZ on, whereas the numeric lists above leave it off.
        Assert.True(Module1.IsDigitalPtzEnabled(client));
    }

    [Fact]
    public void FrameFormatsAndCodecNamesMapBothWays()
    {
        foreach (e_QS_FrameFormat format in new[] { e_QS_FrameFormat.QS_FF_MJPEG, e_QS_FrameFormat.QS_FF_MPEG4, e_QS_FrameFormat.QS_FF_H264 })
        {
            // Each of the three formats survives a round trip from format to codec name and back.
            Assert.Equal(format, Module1.CodecToFrameFormat(null, Module1.FrameFormatToCodec(null, format)));
        }
        Assert.Equal("h264", Module1.FrameFormatToCodec(null, e_QS_FrameFormat.QS_FF_H264));
        Assert.Equal("", Module1.FrameFormatToCodec(null, e_QS_FrameFormat.QS_FF_NOT_DEFINED));
        // The codec name match is case-sensitive: "H264" is not recognised, while "h264" is.
        Assert.Equal(e_QS_FrameFormat.QS_FF_NOT_DEFINED, Module1.CodecToFrameFormat(null, "H264"));
    }

    [Fact]
    public void PtzSpeedAndLevelConversions()
    {
        Assert.Equal(-5, Module1.ConvertPtzSpeed(null, 0));
        Assert.Equal(0, Module1.ConvertPtzSpeed(null, 50));
        Assert.Equal(5, Module1.ConvertPtzSpeed(null, 100));
        // Values from -127 to 127 land on 0 to 5, with 0 giving 2, while -128 gives -5, outside
        // that span.
        Assert.Equal(-5, Module1.ConvertToVivotekLevel(null, -128));
        Assert.Equal(0, Module1.ConvertToVivotekLevel(null, -127));
        Assert.Equal(2, Module1.ConvertToVivotekLevel(null, 0));
        Assert.Equal(5, Module1.ConvertToVivotekLevel(null, 127));
    }
}
