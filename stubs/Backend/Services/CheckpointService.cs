// Stand-in backend: the RpcCheckpoint service over the store. The guards' visits, each with
// its proof image, are made by their mobile app and come from data.json.
using Grpc.Core;
using SOLRITRA.Web;

namespace SOLRITRA.Backend.Services
{
    public class CheckpointService : RpcCheckpoint.RpcCheckpointBase
    {
        private readonly Store store;

        public CheckpointService(Store store)
        {
            this.store = store;
        }

        public override Task<CheckpointRequest> GetCheckpointById(CheckpointLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Checkpoints.Find(request.CheckpointId) ?? Replies.NotFound<CheckpointRequest>("Checkpoint"));
        }

        public override Task<CheckpointResponse> InsertCheckpoint(CheckpointRequest request, ServerCallContext context)
        {
            store.Checkpoints.Insert(request);
            return Task.FromResult(Replies.Done<CheckpointResponse>($"Checkpoint {request.Title} created."));
        }

        /// <summary>
        /// Replaces the checkpoint's title, description and status, and its file when the edit
        /// sends one; it keeps its residence and count (an edit does not send them).
        /// </summary>
        public override Task<CheckpointResponse> UpdateCheckpoint(CheckpointRequest request, ServerCallContext context)
        {
            CheckpointRequest stored = store.Checkpoints.Find(request.CheckpointId);
            if (stored == null)
            {
                return Task.FromResult(Replies.NotFound<CheckpointResponse>("Checkpoint"));
            }
            if (request.File.IsEmpty)
            {
                request.File = stored.File;
            }
            request.ResidenceId = stored.ResidenceId;
            request.CheckpointCont = stored.CheckpointCont;
            store.Checkpoints.Update(request);
            return Task.FromResult(Replies.Done<CheckpointResponse>($"Checkpoint {request.Title} updated."));
        }

        public override Task<CheckpointsList> GetAllCheckpoints(ResCheckpointLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(new CheckpointsList { Items = { store.Checkpoints.Where(c => c.ResidenceId == request.ResidenceId) } });
        }

        /// <summary>
        /// The residence's visits made from DateCreated to DateModified, by the guard and at the
        /// checkpoint asked for (an empty id means any).
        /// </summary>
        public override Task<VisiteCheckpointsList> GetAllVisiteFilterCheckpoints(CheckpointVisitRequest request, ServerCallContext context)
        {
            return Task.FromResult(new VisiteCheckpointsList
            {
                Items =
                {
                    store.CheckpointVisits.Where(v => v.ResidenceId == request.ResidenceId
                        && Filters.Matches(request.UserId, v.UserId)
                        && Filters.Matches(request.CheckpointId, v.CheckpointId)
                        && Filters.InRange(v.DateCreated, request.DateCreated, request.DateModified))
                }
            });
        }

        /// <summary>
        /// One visit, with its proof; the request's CheckpointId carries the visit's id.
        /// </summary>
        public override Task<CheckpointVisitRequest> GetVisiteCheckpointById(CheckpointRequest request, ServerCallContext context)
        {
            return Task.FromResult(store.CheckpointVisits.Find(request.CheckpointId) ?? Replies.NotFound<CheckpointVisitRequest>("Checkpoint visit"));
        }

        public override Task<CheckpointResponse> DeleteCheckpoint(CheckpointLookupModel request, ServerCallContext context)
        {
            return Task.FromResult(store.Checkpoints.Delete(request.CheckpointId)
                ? Replies.Done<CheckpointResponse>("Checkpoint deleted.")
                : Replies.NotFound<CheckpointResponse>("Checkpoint"));
        }
    }
}
