/*
 * Unity component that holds an opposition card's Id and Progress as serialized fields.
 */
using UnityEngine;
using System;

namespace MIMELIO.Data {

[Serializable]
public class OppositionCard: MonoBehaviour {
  public int Id;
  public int Progress;
}

}
