/*
 * Target card whose type is always TargetType.Obstacle; only id and special vary.
 */
using MIMELIO.Card;

namespace MIMELIO.Data {

public class ObstacleCard: TargetCard {
  public ObstacleCard(
    int id,
    TargetSpecial special
  ): base(
    id,
    TargetType.Obstacle,
    special
  ) {
  }
}

}
