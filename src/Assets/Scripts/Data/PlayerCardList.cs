/*
 * Unity component holding a serialized list of player card ids, initially empty.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace MIMELIO.Data {

[Serializable]
public class PlayerCardList: MonoBehaviour {
  public List<PlayerCardId> Cards = new List<PlayerCardId>();
}

}
