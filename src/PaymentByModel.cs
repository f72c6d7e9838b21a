/*
 * Records how a payment was made, by online transfer or at the counter in cash, by card or by
 * cheque; NillPaymentBy at zero is the default.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum PaymentByModel {
    [pbr::OriginalName("NillPaymentBy")] NillPaymentBy = 0,
    [pbr::OriginalName("OnlineTransfer")] OnlineTransfer = 1,
    [pbr::OriginalName("CounterCash")] CounterCash = 2,
    [pbr::OriginalName("CounterCard")] CounterCard = 3,
    [pbr::OriginalName("CounterCheque")] CounterCheque = 4,
  }
  #endregion

}
