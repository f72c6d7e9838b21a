/*
 * Gender choices for protobuf messages, including NotMentioned; Gnull at zero is the default value
 * when none is set.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum GenderModel {
    [pbr::OriginalName("GNull")] Gnull = 0,
    [pbr::OriginalName("Male")] Male = 1,
    [pbr::OriginalName("Female")] Female = 2,
    [pbr::OriginalName("NotMentioned")] NotMentioned = 3,
  }
  #endregion

}
