/*
 * Classifies bill types carried in protobuf messages, from maintenance and renovation to facility
 * fees and move-in or move-out charges; BillNill, at zero, is the default.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum BillModel {
    [pbr::OriginalName("BillNill")] BillNill = 0,
    [pbr::OriginalName("Maintenance")] Maintenance = 1,
    [pbr::OriginalName("Renovation")] Renovation = 2,
    [pbr::OriginalName("FacilityDepositFees")] FacilityDepositFees = 3,
    [pbr::OriginalName("FacilityUsageFees")] FacilityUsageFees = 4,
    [pbr::OriginalName("Panality")] Panality = 5,
    [pbr::OriginalName("MoveIn")] MoveIn = 6,
    [pbr::OriginalName("MoveOut")] MoveOut = 7,
  }
  #endregion

}
