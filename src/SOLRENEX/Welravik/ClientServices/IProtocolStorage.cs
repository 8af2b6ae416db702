/*
 * Contract for an ordered collection of protocol slots that can be indexed, read, stored, erased,
 * counted and enumerated, and that raises an event carrying each changed slot.
 */
using SOLRENEX.Welravik.Common;
using System.Collections.Generic;

namespace SOLRENEX.Welravik.ClientServices
{
    public delegate void SlotChangeEvent(ProtocolSlot slot);

    public interface IProtocolStorage : IEnumerable<ProtocolSlot>
    {
        event SlotChangeEvent OnSlotChange;

        ProtocolSlot this[int order] { get; }
        void Store(ProtocolSlot slot);

        void Erase(int order);

        ProtocolSlot Read(int order);

        int SlotCount();
    }
}
