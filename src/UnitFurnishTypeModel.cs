/*
 * Furnishing level of a unit: furnished, semi-furnished or non-furnished; Uftnull at zero is the
 * enum's default value.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum UnitFurnishTypeModel {
    [pbr::OriginalName("UFTNull")] Uftnull = 0,
    [pbr::OriginalName("Furnished")] Furnished = 1,
    [pbr::OriginalName("SemiFurnished")] SemiFurnished = 2,
    [pbr::OriginalName("NonFurnished")] NonFurnished = 3,
  }
  #endregion

}
