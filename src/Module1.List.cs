/*
 * Builds and works the two queues as circular doubly linked lists. Each list has its proxy at +0,
 * allocators at +4 to +16, a head node at +20 and a count at +24. Enqueue links a new node between
 * the last node and the head, so items join the back. PopRtpQueueFront unlinks the head's next
 * node, so items leave from the front. Each queue's auto-reset event at +32 serves as its lock,
 * which PostRtpPacketToQueue holds around the enqueue.
 */
using System.Runtime.InteropServices;

// std::list support for the device and RTP packet queues, and the queues' construction.
internal partial class Module1
{
    /// <summary>
    /// Raw storage for _Count nodes, unconstructed; the second parameter is not used.
    /// </summary>
    internal static unsafe std.DeviceListNodes._Node* AllocateDeviceNodeBuffer(uint _Count, std.DeviceListNodes._Node* __unnamed001)
    {
        return (std.DeviceListNodes._Node*)AllocateMemory(_Count * (uint)sizeof(std.DeviceListNodes._Node));
    }

    internal static unsafe std.RtpListNodes._Node* AllocateRtpNodeBuffer(uint _Count, std.RtpListNodes._Node* __unnamed001)
    {
        return (std.RtpListNodes._Node*)AllocateMemory(_Count * (uint)sizeof(std.RtpListNodes._Node));
    }

    internal static unsafe std._Aux_cont* AllocateAuxContainerBuffer(uint _Count, std._Aux_cont* __unnamed001)
    {
        return (std._Aux_cont*)AllocateMemory(_Count * (uint)sizeof(std._Aux_cont));
    }

    internal static unsafe std._Container_base_aux* GetIteratorContainer(std._Iterator_base_aux* _Myself)
    {
        return GetContainerBase(*(std._Aux_cont**)_Myself);
    }

    // The list's base: its proxy, whose first word points back at the list, is made at +0.
    internal static unsafe void ResetRtpContainer(std.RtpPacketListContainer* _Myself)
    {
        // One proxy comes from the allocator at +4, and its first word is set to point back at the
        // list.
        std._Aux_cont* proxy = AllocateAuxContainer((std.AuxContainerAllocator*)((nint)_Myself + 4), 1u);
        SetAuxContainer(proxy, (std._Container_base_aux*)_Myself);
        *(std._Aux_cont**)_Myself = proxy;
    }

    internal static unsafe CqhRTPPacket** GetRtpQueueFront(std.RtpPacketList* _Myself)
    {
        std.RtpPacketList.Iterator iterator;
        return GetRtpPacketSlot(InitializeRtpIteratorStart(_Myself, &iterator));
    }

    internal static unsafe void PopRtpQueueFront(std.RtpPacketList* _Myself)
    {
        // The front is the head's next node. Its neighbours are linked past it, and only then is
        // the node destroyed and freed and the count lowered by one.
        std.RtpListNodes._Node* node = *GetRtpNodeNextLink(*(std.RtpListNodes._Node**)((nint)_Myself + 20));
        *GetRtpNodeNextLink(*GetRtpNodePrevLink(node)) = *GetRtpNodeNextLink(node);
        *GetRtpNodePrevLink(*GetRtpNodeNextLink(node)) = *GetRtpNodePrevLink(node);
        DestroyRtpNode((std.RtpNodeAllocator*)((nint)_Myself + 8), node);
        FreeRtpNode((std.RtpNodeAllocator*)((nint)_Myself + 8), node, 1u);
        *(int*)((nint)_Myself + 24) -= 1;
    }

    internal static unsafe void EnqueueDevice(DeviceQueue* _Myself, CqhDevice* pDevice)
    {
        std.DeviceList* list = (std.DeviceList*)((nint)_Myself + 4);
        std.DeviceListNodes._Node* head = *(std.DeviceListNodes._Node**)((nint)list + 20);
        // The new node's next is the head and its prev the old last node; then both neighbours
        // point at it. On an empty list, last is the head, so one enqueue gives head ↔ node ↔
        // head.
        std.DeviceListNodes._Node* last = *GetNodePrevLink(head);
        std.DeviceListNodes._Node* node = AllocateListNodes((std.DeviceNodeAllocator*)((nint)list + 8), 1u);
        AssignNodeLink((std.DeviceNodePtrAllocator*)((nint)list + 12), GetNodeNextLink(node), &head);
        AssignNodeLink((std.DeviceNodePtrAllocator*)((nint)list + 12), GetNodePrevLink(node), &last);
        AssignDeviceSlot((std.DevicePtrAllocator*)((nint)list + 16), GetNodeDeviceLink(node), &pDevice);
        *(int*)((nint)list + 24) += 1;
        *GetNodePrevLink(head) = node;
        *GetNodeNextLink(last) = node;
    }

    internal static unsafe void EnqueueRtpPacket(RtpPacketQueue* _Myself, CqhRTPPacket* pPacket)
    {
        std.RtpPacketList* list = (std.RtpPacketList*)((nint)_Myself + 4);
        std.RtpListNodes._Node* head = *(std.RtpListNodes._Node**)((nint)list + 20);
        std.RtpListNodes._Node* last = *GetRtpNodePrevLink(head);
        std.RtpListNodes._Node* node = AllocateRtpNodes((std.RtpNodeAllocator*)((nint)list + 8), 1u);
        AssignRtpNodeLink((std.RtpNodePtrAllocator*)((nint)list + 12), GetRtpNodeNextLink(node), &head);
        AssignRtpNodeLink((std.RtpNodePtrAllocator*)((nint)list + 12), GetRtpNodePrevLink(node), &last);
        AssignRtpPacketSlot((std.MemoryBlock*)((nint)list + 16), GetRtpNodePacketLink(node), &pPacket);
        *(int*)((nint)list + 24) += 1;
        *GetRtpNodePrevLink(head) = node;
        *GetRtpNodeNextLink(last) = node;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool PostRtpPacketToQueue(RtpPacketQueue* _Myself, CqhRTPPacket* pPacket)
    {
        // A result of 0 means the event was taken. After a 10 s timeout nothing is queued and
        // false comes back. Created signalled and auto-reset, the event lets one poster in at a
        // time until SetEvent releases it.
        if (WaitForSingleObject(*(void**)((nint)_Myself + 32), 10000u) != 0)
        {
            return false;
        }
        EnqueueRtpPacket(_Myself, pPacket);
        SetEvent(*(void**)((nint)_Myself + 32));
        return true;
    }

    // Both queues: an empty list (its proxy and a head node linked to itself) at +4, and the lock,
    // an auto-reset event created signalled, at +32.
    internal static unsafe DeviceQueue* InitializeDeviceQueue(DeviceQueue* _Myself)
    {
        std.DeviceList* list = (std.DeviceList*)((nint)_Myself + 4);
        // The device list reuses the RTP container reset, which expects the same proxy-at-+0,
        // allocator-at-+4 layout.
        ResetRtpContainer((std.RtpPacketListContainer*)list);
        std.DeviceListNodes._Node* head = AllocateListNodes((std.DeviceNodeAllocator*)((nint)list + 8), 1u);
        // A head whose next and prev both point at itself is the empty list, with the count at
        // zero.
        AssignNodeLink((std.DeviceNodePtrAllocator*)((nint)list + 12), GetNodeNextLink(head), &head);
        AssignNodeLink((std.DeviceNodePtrAllocator*)((nint)list + 12), GetNodePrevLink(head), &head);
        *(std.DeviceListNodes._Node**)((nint)list + 20) = head;
        *(int*)((nint)list + 24) = 0;
        *(void**)((nint)_Myself + 32) = CreateEventA(null, 0, 1, null);
        return _Myself;
    }

    internal static unsafe RtpPacketQueue* InitializeRtpPacketQueue(RtpPacketQueue* _Myself)
    {
        std.RtpPacketList* list = (std.RtpPacketList*)((nint)_Myself + 4);
        ResetRtpListBase((std.RtpPacketListBase*)list);
        std.RtpListNodes._Node* head = AllocateRtpNodes((std.RtpNodeAllocator*)((nint)list + 8), 1u);
        AssignRtpNodeLink((std.RtpNodePtrAllocator*)((nint)list + 12), GetRtpNodeNextLink(head), &head);
        AssignRtpNodeLink((std.RtpNodePtrAllocator*)((nint)list + 12), GetRtpNodePrevLink(head), &head);
        *(std.RtpListNodes._Node**)((nint)list + 20) = head;
        *(int*)((nint)list + 24) = 0;
        *(void**)((nint)_Myself + 32) = CreateEventA(null, 0, 1, null);
        return _Myself;
    }

    internal static unsafe void DestroyDeviceQueue(DeviceQueue* _Myself)
    {
        std.DeviceList* list = (std.DeviceList*)((nint)_Myself + 4);
        std.DeviceListNodes._Node* head = *(std.DeviceListNodes._Node**)((nint)list + 20);
        // Follows next links from the head's next until the walk returns to the head, freeing each
        // node, then frees the head. The devices the nodes point at are shut down separately by
        // ShutdownVivotekHardware.
        for (std.DeviceListNodes._Node* node = *GetNodeNextLink(head); node != head;)
        {
            std.DeviceListNodes._Node* next = *GetNodeNextLink(node);
            FreeListNode((std.DeviceNodeAllocator*)((nint)list + 8), node, 1u);
            node = next;
        }
        FreeListNode((std.DeviceNodeAllocator*)((nint)list + 8), head, 1u);
        // The proxy goes back to the allocator at +4 it came from, and the lock's handle is closed
        // before the queue itself is deleted.
        FreeAuxContainer((std.AuxContainerAllocator*)((nint)list + 4), *(std._Aux_cont**)list, 1u);
        CloseHandle(*(void**)((nint)_Myself + 32));
        delete(_Myself);
    }

    internal static unsafe void DestroyRtpPacketQueue(RtpPacketQueue* _Myself)
    {
        std.RtpPacketList* list = (std.RtpPacketList*)((nint)_Myself + 4);
        ReleaseRtpQueue(list);
        FreeAuxContainer((std.AuxContainerAllocator*)((nint)list + 4), *(std._Aux_cont**)list, 1u);
        CloseHandle(*(void**)((nint)_Myself + 32));
        delete(_Myself);
    }
}
