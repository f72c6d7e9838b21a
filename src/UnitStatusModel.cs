/*
 * States a unit can be in, such as sold, unsold, defective, rejected, loan rejected or requested;
 * Usnull at zero is the enum's default value.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum UnitStatusModel {
    [pbr::OriginalName("USNull")] Usnull = 0,
    [pbr::OriginalName("Sold")] Sold = 1,
    [pbr::OriginalName("UnSold")] UnSold = 2,
    [pbr::OriginalName("Defective")] Defective = 3,
    [pbr::OriginalName("Rejected")] Rejected = 4,
    [pbr::OriginalName("LoanRejected")] LoanRejected = 5,
    [pbr::OriginalName("Requested")] Requested = 6,
  }
  #endregion

}
