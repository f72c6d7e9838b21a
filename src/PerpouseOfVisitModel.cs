/*
 * Purposes a visitor can give, from deliveries and services to pick-ups, drop-offs and family
 * visits; PerpouseOfVisitNull at zero is the enum's default value.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum PerpouseOfVisitModel {
    [pbr::OriginalName("PerpouseOfVisitNull")] PerpouseOfVisitNull = 0,
    [pbr::OriginalName("Delivery")] Delivery = 1,
    [pbr::OriginalName("Service")] Service = 2,
    [pbr::OriginalName("PickUp")] PickUp = 3,
    [pbr::OriginalName("DropOff")] DropOff = 4,
    [pbr::OriginalName("FamilyAndFriends")] FamilyAndFriends = 5,
  }
  #endregion

}
