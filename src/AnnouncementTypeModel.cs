/*
 * Distinguishes announcements from notices in protobuf messages; AnnouncementNill, at zero, is the
 * enum's default value.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum AnnouncementTypeModel {
    [pbr::OriginalName("AnnouncementNill")] AnnouncementNill = 0,
    [pbr::OriginalName("Announcement")] Announcement = 1,
    [pbr::OriginalName("Notice")] Notice = 2,
  }
  #endregion

}
