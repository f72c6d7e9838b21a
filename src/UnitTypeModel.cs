/*
 * Tenure of a unit, freehold or leasehold, for protobuf messages; Utnull at zero is the default.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum UnitTypeModel {
    [pbr::OriginalName("UTNull")] Utnull = 0,
    [pbr::OriginalName("FreeHold")] FreeHold = 1,
    [pbr::OriginalName("LeaseHold")] LeaseHold = 2,
  }
  #endregion

}
