/*
 * Payment states for protobuf messages, including refunded and deposit entries; Nill, at zero, is
 * the enum's default value.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum PaymentStatusModel {
    [pbr::OriginalName("Nill")] Nill = 0,
    [pbr::OriginalName("Paid")] Paid = 1,
    [pbr::OriginalName("NotPaid")] NotPaid = 2,
    [pbr::OriginalName("Refunded")] Refunded = 3,
    [pbr::OriginalName("Deposit")] Deposit = 4,
  }
  #endregion

}
