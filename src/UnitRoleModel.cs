/*
 * Tells whether a person holds a unit as owner or tenant; Urnull is the zero default.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum UnitRoleModel {
    [pbr::OriginalName("URNull")] Urnull = 0,
    [pbr::OriginalName("Owner")] Owner = 1,
    [pbr::OriginalName("Tenant")] Tenant = 2,
  }
  #endregion

}
