/*
 * Marks an item as a banner or a document in protobuf messages; BNone, whose wire name is bNone,
 * is the zero default.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum DocBannerTypeModel {
    [pbr::OriginalName("bNone")] BNone = 0,
    [pbr::OriginalName("Banner")] Banner = 1,
    [pbr::OriginalName("Document")] Document = 2,
  }
  #endregion

}
