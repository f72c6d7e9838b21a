/*
 * Residence categories for protobuf messages, covering residential, commercial, industrial,
 * agricultural, special-purpose, individual, villa and mixed-use property; Rtnull at zero is the
 * default. Each number is set explicitly, so reordering the members would not change any stored
 * value.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum ResidenceTypeModel {
    [pbr::OriginalName("RTNull")] Rtnull = 0,
    [pbr::OriginalName("Residential")] Residential = 1,
    [pbr::OriginalName("Commercial")] Commercial = 2,
    [pbr::OriginalName("Industrial")] Industrial = 3,
    [pbr::OriginalName("Agriculture")] Agriculture = 4,
    [pbr::OriginalName("SpecialPurpose")] SpecialPurpose = 5,
    [pbr::OriginalName("Individual")] Individual = 6,
    [pbr::OriginalName("Villa")] Villa = 7,
    [pbr::OriginalName("MixedUse")] MixedUse = 8,
  }
  #endregion

}
