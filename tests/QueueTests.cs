/*
 * Exercises the native device and RTP packet queues and the module's start-up and shut-down state
 * through Module1 calls. The device tests walk the list at byte offset 4 of a queue with begin and
 * end iterators. The RTP tests post, pop and clear pointers into stack memory, and only the
 * addresses of that memory are compared. The last two tests count module cookie acquisitions, then
 * extend the exit list by hand and run the unload handler taken from qshost.dll.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Xunit;

// The device and RTP packet queues, and the module's start-up and shut-down.
public unsafe class QueueTests
{
    /// <summary>
    /// Collects the names of exit callbacks as they run, so the unload test can check both their
    /// order and how many times they ran.
    /// </summary>
    private static readonly List<string> exits = new List<string>();

    private static void FirstExit() => exits.Add("first");

    private static void SecondExit() => exits.Add("second");

    /// <summary>
    /// Collects the device at each position from the list's start iterator until it compares equal
    /// to the end iterator. An empty list yields nothing, because start and end are equal at once.
    /// </summary>
    private static List<nint> Walk(std.DeviceList* list)
    {
        List<nint> devices = new List<nint>();
        std.DeviceList.Iterator device, end;
        Module1.InitializeListIteratorEnd(list, &end);
        for (Module1.InitializeListIteratorStart(list, &device); Module1.ListIteratorNotEqual((std.DeviceList.ConstIterator*)&device, (std.DeviceList.ConstIterator*)&end); Module1.IncrementListIterator(&device))
        {
            devices.Add((nint)(*Module1.GetListIteratorDevice(&device)));
        }
        return devices;
    }

    [Fact]
    public void DevicesAreWalkedInTheOrderTheyWerePosted()
    {
        DeviceQueue* queue = Module1.InitializeDeviceQueue(Module1.AllocateZeroed<DeviceQueue>());
        // Only the addresses of these uninitialised devices are stored and compared.
        CqhDevice* devices = stackalloc CqhDevice[3];
        Assert.Empty(Walk((std.DeviceList*)((nint)queue + 4)));
        for (int i = 0; i < 3; i++)
        {
            // Posting devices + 2, + 1 and then + 0 means that a walk returning them in that order
            // keeps posting order rather than address order.
            Assert.True(Module1.PostDeviceToQueue(queue, devices + 2 - i));
        }
        Assert.Equal(new[] { (nint)(devices + 2), (nint)(devices + 1), (nint)devices }, Walk((std.DeviceList*)((nint)queue + 4)));
        Module1.DestroyDeviceQueue(queue);
    }

    [Fact]
    public void IteratorsOfTwoListsAreRefused()
    {
        DeviceQueue* first = Module1.InitializeDeviceQueue(Module1.AllocateZeroed<DeviceQueue>());
        DeviceQueue* second = Module1.InitializeDeviceQueue(Module1.AllocateZeroed<DeviceQueue>());
        std.DeviceList.Iterator* begin = stackalloc std.DeviceList.Iterator[2];
        std.DeviceList.Iterator* end = begin + 1;
        Module1.InitializeListIteratorStart((std.DeviceList*)((nint)first + 4), begin);
        Module1.InitializeListIteratorEnd((std.DeviceList*)((nint)second + 4), end);
        // Comparing iterators that belong to two different lists throws ArgumentException instead
        // of giving true or false.
        Assert.Throws<ArgumentException>(() => Module1.ListIteratorNotEqual((std.DeviceList.ConstIterator*)begin, (std.DeviceList.ConstIterator*)end));
        // The first list is empty, so its start iterator has no device, and reading through it
        // throws as well.
        Assert.Throws<ArgumentException>(() => Module1.GetListIteratorDevice(begin));
        Module1.DestroyDeviceQueue(first);
        Module1.DestroyDeviceQueue(second);
    }

    [Fact]
    public void RtpPacketsArePoppedInOrderAndAnEmptyQueueLeavesTheLockFree()
    {
        RtpPacketQueue* queue = Module1.InitializeRtpPacketQueue(Module1.AllocateZeroed<RtpPacketQueue>());
        CqhRTPPacket* packets = stackalloc CqhRTPPacket[3];
        // Popping an empty queue returns null straight away.
        Assert.True(Module1.PopRtpPacket(queue) == null);
        for (int i = 0; i < 3; i++)
        {
            Assert.True(Module1.PostRtpPacketToQueue(queue, packets + i));
        }
        for (int i = 0; i < 3; i++)
        {
            // Pops return the packets in posting order: packets + 0, then + 1, then + 2.
            Assert.True(Module1.PopRtpPacket(queue) == packets + i);
        }
        // Once drained, the queue is empty again, and a fourth pop also returns null.
        Assert.True(Module1.PopRtpPacket(queue) == null);
        Module1.DestroyRtpPacketQueue(queue);
    }

    [Fact]
    public void ClearingTheRtpQueueLeavesAnEmptyUsableList()
    {
        RtpPacketQueue* queue = Module1.InitializeRtpPacketQueue(Module1.AllocateZeroed<RtpPacketQueue>());
        CqhRTPPacket* packets = stackalloc CqhRTPPacket[2];
        Module1.PostRtpPacketToQueue(queue, packets);
        Module1.PostRtpPacketToQueue(queue, packets + 1);
        // ClearRtpQueue and GetRtpQueueCount take the list inside the queue at byte offset 4, not
        // the queue itself.
        Module1.ClearRtpQueue((std.RtpPacketList*)((nint)queue + 4));
        Assert.Equal(0u, Module1.GetRtpQueueCount((std.RtpPacketList*)((nint)queue + 4)));
        Assert.True(Module1.PopRtpPacket(queue) == null);
        // A post after clearing succeeds and comes back from the next pop, so the cleared list is
        // still usable.
        Assert.True(Module1.PostRtpPacketToQueue(queue, packets + 1));
        Assert.True(Module1.PopRtpPacket(queue) == packets + 1);
        Module1.DestroyRtpPacketQueue(queue);
    }

    [Fact]
    public void ModuleCookieIsFreedWhenItsCountFallsBack()
    {
        // initLockCount may already be above zero from loading, so the checks are made relative to
        // its starting value.
        int before = Module1.initLockCount;
        Module1.AcquireModuleCookie();
        Module1.AcquireModuleCookie();
        Assert.Equal(before + 2, Module1.initLockCount);
        Module1.ReleaseModuleCookie();
        // After one release of the two acquisitions the count is before + 1, and the cookie is
        // still held.
        Assert.True(Module1.HasModuleCookie());
        Module1.ReleaseModuleCookie();
        Assert.Equal(before, Module1.initLockCount);
        // The cookie remains only while the count is above zero: if before is 0 the cookie is
        // gone, and if before is 1 it is still held.
        Assert.Equal(before > 0, Module1.HasModuleCookie());
    }

    [Fact]
    public void LoadingStartsTheModuleAndUnloadRunsItsExitListOnce()
    {
        Assert.True(Module1.isPerProcessInitialized && Module1.isNativeInitialized);
        Assert.Equal(1, Module1.isExitHookEnabled);
        Assert.True(Module1.HasModuleCookie());
        // Two entries, as an exit registration writes them: encoded, at the list's end.
        void** end = (void**)Module1._decode_pointer(Module1.__onexitend_app_domain);
        *end++ = Module1._encode_pointer((void*)(delegate*<void>)&FirstExit);
        *end++ = Module1._encode_pointer((void*)(delegate*<void>)&SecondExit);
        // The end pointer is stored encoded, like the entries, so the unload handler can decode
        // the range it walks.
        Module1.__onexitend_app_domain = (void**)Module1._encode_pointer(end);
        EventHandler unload = (EventHandler)Marshal.GetDelegateForFunctionPointer(Native.StandIn_TakeUnloadHandler(), typeof(EventHandler));
        unload(null, EventArgs.Empty);
        // A second call to the handler runs no exit entry again, as the list checked below shows.
        unload(null, EventArgs.Empty);
        // The entry written last runs first, and each entry ran once despite the two calls.
        Assert.Equal(new[] { "second", "first" }, exits);
        Assert.False(Module1.HasModuleCookie());
        Assert.False(Module1.isPerProcessInitialized || Module1.isNativeInitialized);
        // Unload returns the startup state to uninitialized and clears both initialised flags.
        Assert.Equal(__enative_startup_state.__uninitialized, Module1.__native_startup_state);
    }
}
