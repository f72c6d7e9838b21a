/*
 * Splits nationality into Malaysian and non-Malaysian for protobuf messages; Nnull, at zero, is
 * the default.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum NationalityModel {
    [pbr::OriginalName("NNull")] Nnull = 0,
    [pbr::OriginalName("Malaysian")] Malaysian = 1,
    [pbr::OriginalName("NonMalaysian")] NonMalaysian = 2,
  }
  #endregion

}
