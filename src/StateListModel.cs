/*
 * Malaysian states and federal territories as protobuf enum values numbered 1 to 15 in listed
 * order; Slnull at zero is the default. Each number is set explicitly, so a state's stored value
 * stays the same even if members are reordered, and OriginalName gives the wire name.
 */
#pragma warning disable CS1591, CS0612, CS3021, IDE1006

using pbr = global::Google.Protobuf.Reflection;

namespace SOLRITRA.Web {

  #region Enums
  public enum StateListModel {
    [pbr::OriginalName("SLNull")] Slnull = 0,
    [pbr::OriginalName("Johor")] Johor = 1,
    [pbr::OriginalName("Kedah")] Kedah = 2,
    [pbr::OriginalName("Kelantan")] Kelantan = 3,
    [pbr::OriginalName("KualaLumpur")] KualaLumpur = 4,
    [pbr::OriginalName("Labuan")] Labuan = 5,
    [pbr::OriginalName("Melaka")] Melaka = 6,
    [pbr::OriginalName("NegeriSembilan")] NegeriSembilan = 7,
    [pbr::OriginalName("Pahang")] Pahang = 8,
    [pbr::OriginalName("Perak")] Perak = 9,
    [pbr::OriginalName("Perlis")] Perlis = 10,
    [pbr::OriginalName("Penang")] Penang = 11,
    [pbr::OriginalName("Sabah")] Sabah = 12,
    [pbr::OriginalName("Sarawak")] Sarawak = 13,
    [pbr::OriginalName("Selangor")] Selangor = 14,
    [pbr::OriginalName("Terengganu")] Terengganu = 15,
  }
  #endregion

}
