// Stand-in backend: the RpcSlot service over the store. A slot belongs to a facility;
// the facility's name is read from its record whenever the slot is sent.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class SlotService : RpcSlot.RpcSlotBase
    {
        private readonly Store store;

        public SlotService(Store store)
        {
            this.store = store;
        }

        public override Task<SlotRequest> GetSlotById(SlotLookupModel request, ServerCallContext context)
        {
            SlotRequest slot = store.Slots.Find(request.SlotId);
            return Task.FromResult(slot == null ? Replies.NotFound<SlotRequest>("Slot") : Named(slot));
        }

        public override Task<SlotResponse> InsertSlot(SlotRequest request, ServerCallContext context)
        {
            store.Slots.Insert(request);
            return Task.FromResult(Replies.Done<SlotResponse>($"Slot {request.SlotName} created."));
        }

        /// <summary>
        /// Replaces the slot's name, times, head count and status; it stays with its residence
        /// and facility (an edit does not send them).
        /// </summary>
        public override Task<SlotResponse> UpdateSlot(SlotRequest request, ServerCallContext context)
        {
            SlotRequest stored = store.Slots.Find(request.SlotId);
            if (stored == null)
            {
                return Task.FromResult(Replies.NotFound<SlotResponse>("Slot"));
            }
            request.ResidenceId = stored.ResidenceId;
            request.FacilityId = stored.FacilityId;
            store.Slots.Update(request);
            return Task.FromResult(Replies.Done<SlotResponse>($"Slot {request.SlotName} updated."));
        }

        public override Task<SlotsList> GetAllSlots(ResSlotLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(new SlotsList { Items = { store.Slots.Where(s => s.ResidenceId == request.ResidenceId).Select(Named) } });
        }

        public override Task<SlotResponse> DeleteSlot(SlotLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Slots.Delete(request.SlotId)
                ? Replies.Done<SlotResponse>("Slot deleted.")
                : Replies.NotFound<SlotResponse>("Slot"));
        }

        private SlotRequest Named(SlotRequest slot)
        {
            slot.FacilityName = store.Facilities.Find(slot.FacilityId)?.Name ?? "";
            return slot;
        }
    }
}
