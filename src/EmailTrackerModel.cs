/*
 * Names the kinds of email tracked, such as registration, password reset and promotion; Etnull at
 * zero is the enum's default value.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum EmailTrackerModel {
    [pbr::OriginalName("ETNull")] Etnull = 0,
    [pbr::OriginalName("Registration")] Registration = 1,
    [pbr::OriginalName("ForgotPassword")] ForgotPassword = 2,
    [pbr::OriginalName("Promotion")] Promotion = 3,
  }
  #endregion

}
