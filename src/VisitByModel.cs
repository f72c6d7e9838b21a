/*
 * How a visitor arrives, on foot, by bike or by car; VisitByNull at zero is the enum's default
 * value.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum VisitByModel {
    [pbr::OriginalName("VisitByNull")] VisitByNull = 0,
    [pbr::OriginalName("WalkIn")] WalkIn = 1,
    [pbr::OriginalName("Bike")] Bike = 2,
    [pbr::OriginalName("Car")] Car = 3,
  }
  #endregion

}
