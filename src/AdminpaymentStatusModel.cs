/*
 * Lists admin payment states from request through verification or rejection; OriginalName keeps
 * the protobuf names, and the zero member is the default value.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum AdminpaymentStatusModel {
    [pbr::OriginalName("NillAdminpaymentStatusModel")] NillAdminpaymentStatusModel = 0,
    [pbr::OriginalName("PaymentRequested")] PaymentRequested = 1,
    [pbr::OriginalName("PaymentVerified")] PaymentVerified = 2,
    [pbr::OriginalName("PaymentRejected")] PaymentRejected = 3,
  }
  #endregion

}
