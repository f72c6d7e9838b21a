/*
 * Priority levels numbered from High at 1 to Low at 3; PrioritiesNull at zero is the default and
 * names no priority.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum PrioritiesModel {
    [pbr::OriginalName("PrioritiesNull")] PrioritiesNull = 0,
    [pbr::OriginalName("High")] High = 1,
    [pbr::OriginalName("Medium")] Medium = 2,
    [pbr::OriginalName("Low")] Low = 3,
  }
  #endregion

}
