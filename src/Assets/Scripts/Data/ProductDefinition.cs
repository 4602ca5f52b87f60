/*
 * Plain record for one purchasable product: its id, availability and enabled flags (enabled starts
 * false), and one identifier string per store.
 */
namespace MIMELIO.Data {
public class ProductDefinition {
  public PurchasableProductId Id;
  public bool Available;
  public bool Enabled = false;
  public string InternalId;
  public string HiddenAchievementId;
  public string QuataNiaId;
  public string GooglePlayId;
  public string MacAppStoreId;
  public string AppleAppStoreId;
  public string WindowsStoreId;
  public string AmazonAppStoreId;
}
}
