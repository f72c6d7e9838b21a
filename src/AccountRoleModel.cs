/*
 * Defines account roles for protobuf messages, with OriginalName recording each wire name; Arnull
 * is zero, so it is the enum's default value and marks no role.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum AccountRoleModel {
    [pbr::OriginalName("ARNull")] Arnull = 0,
    [pbr::OriginalName("SuperAdministrator")] SuperAdministrator = 1,
    [pbr::OriginalName("ManagementAdmin")] ManagementAdmin = 2,
    [pbr::OriginalName("SecurityGuard")] SecurityGuard = 3,
    [pbr::OriginalName("Technician")] Technician = 4,
    [pbr::OriginalName("User")] User = 5,
  }
  #endregion

}
