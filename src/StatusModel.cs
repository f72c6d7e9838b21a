/*
 * Lifecycle states shared by protobuf messages, from Active and Pending through Reject, Block,
 * Finished, Processing and Suspended; Snull, at zero, is the default value.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum StatusModel {
    [pbr::OriginalName("SNull")] Snull = 0,
    [pbr::OriginalName("Active")] Active = 1,
    [pbr::OriginalName("Pending")] Pending = 2,
    [pbr::OriginalName("Reject")] Reject = 3,
    [pbr::OriginalName("Block")] Block = 4,
    [pbr::OriginalName("Finished")] Finished = 5,
    [pbr::OriginalName("Processing")] Processing = 6,
    [pbr::OriginalName("Suspended")] Suspended = 7,
  }
  #endregion

}
