// The shop's expansions; each value indexes StaticData.PurchaseableProducts.
namespace MIMELIO.Data {
public enum PurchasableProductId {
  FanFavorites = 0,
  HelpingHands = 1,
  WardensAttack = 2,
  MouseAndVariants = 3,
  Kickstarter = 4,
  RaCrossover = 5
}
}
